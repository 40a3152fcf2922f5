/*
 * Handles WeChat-side requests for the cent pay password, a coupon lookup, navigation images,
 * recommendation records, car plates, car notes, points-for-money lookups and parking payments,
 * turning a JSON request string into a JSON response string returned through an out parameter.
 * Every handler rejects a null or empty body, then deserializes an AppHtml5Interface envelope.
 * Eleven handlers also parse the envelope's data into their own parameter type, check the
 * signature with CrmPubUtils.CheckSign, test required fields in a fixed order and answer with
 * SpellFailJson on the first failure. The other four pass the envelope on unchecked. On success a
 * static processing method fills a CrmAppInterface, which is serialized and has its CRLF pairs
 * stripped.
 */
using BravaLia.Crm.AppServer;
using CrmAppServerWeb;
using Newtonsoft.Json;
using System;
using System.Web;


namespace CrmAppServerWeb
{
    public partial class WeChatInterface : IHttpHandler
    {
        /// <summary>
        /// Changes the cent pay password. It requires non-empty oldpsw and psw in a signed
        /// WeChatSubmitUpdateCentPayPswCon and hands the parsed parameters and the envelope to
        /// WeChatBuyGiftCardProc.WeChatSubmitUpdateCentPayPsw.
        /// </summary>
        private void WeChatServerSubmitUpdateCentPayPsw(string reqJsonStr, out string respJsonStr)
        {
            // respJsonStr is an out parameter, so it must be assigned before any of the early
            // returns below. It stays empty until a failure JSON or the serialized result replaces
            // it.
            respJsonStr = string.Empty;

            CrmAppInterface appInterface = new CrmAppInterface();

            string tmpErrInfo = string.Empty;
            // A null or empty body fails at once with code 2, before any JSON parsing. A body
            // holding only whitespace passes this test and reaches the deserializer.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }


            AppHtml5Interface appHtml5Interface = new AppHtml5Interface();
            // Newtonsoft returns null when the body is the JSON literal null and throws on
            // malformed JSON. Nothing in this method catches that exception, so it propagates to
            // the caller.
            appHtml5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatSubmitUpdateCentPayPswCon paramCon = null;
            // data is read only when both the envelope and data exist. It is turned back into text
            // with ToString and parsed a second time into this handler's own parameter type, so a
            // missing envelope and a missing data both end with paramCon null.
            if (appHtml5Interface != null && appHtml5Interface.data != null)
                paramCon = JsonConvert.DeserializeObject<WeChatSubmitUpdateCentPayPswCon>(appHtml5Interface.data.ToString());

            // Each following check runs only while tmpErrInfo is still empty, so only the first
            // failing check sets the message. This null check must come first because CheckSign
            // and the field tests dereference paramCon and appHtml5Interface; once it passes, both
            // are non-null.
            if (tmpErrInfo.Length == 0 && paramCon == null)
                tmpErrInfo = "非法请求：缺少必要参数data";
            if (tmpErrInfo.Length == 0)
            {
                // CheckSign writes tmpErrInfo through its out parameter. On false, that text is
                // replaced by the fixed signature-failure message. On true, the later checks work
                // only if CheckSign leaves tmpErrInfo as an empty, non-null string.
                bool checkSignRes = CrmPubUtils.CheckSign(paramCon, appHtml5Interface.timestamp, appHtml5Interface.sign, out tmpErrInfo);
                if (!checkSignRes)
                {
                    tmpErrInfo = "签名失败";
                }
            }
            // Example: a correctly signed request with oldpsw "" and psw "" stops here with the
            // original-password message. The psw check below is then skipped because tmpErrInfo is
            // no longer empty.
            if (tmpErrInfo.Length == 0 && (paramCon.oldpsw == null || paramCon.oldpsw.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数 原密码";
            }
            if (tmpErrInfo.Length == 0 && (paramCon.psw == null || paramCon.psw.Length == 0))
            {
                string tmpStr = "";
                tmpErrInfo = "非法请求：缺少必要参数 密码" + tmpStr;
            }

            // Any collected message becomes a failure JSON with code 2, the code every validation
            // failure in this file uses, and the processing call is skipped.
            if (tmpErrInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }

            // The processing method must assign appInterface because it is an out parameter. This
            // handler only serializes whatever that method returns.
            WeChatBuyGiftCardProc.WeChatSubmitUpdateCentPayPsw(out appInterface,paramCon, appHtml5Interface);
            // The result is serialized through CrmAppServerPlatform.Json_ToShortDateString, and
            // every "\r\n" pair is removed, so "{\r\n  \"a\": 1\r\n}" becomes "{  \"a\": 1}". A
            // lone "\n" is left in place.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterface).Replace("\r\n","");
        }

        

        /// <summary>
        /// Looks up a coupon by cent verify code. The envelope goes straight to
        /// WeChatCouponByCentProc.WeChatGetCouponByCentVerifyCode with no data parsing and no
        /// signature check here, so any field rules live in that method.
        /// </summary>
        private void WeChatServerGetCouponByCentVerifyCode(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;  
            CrmAppInterface appInterface = new CrmAppInterface();

            string tmpErrInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }

            

            AppHtml5Interface appHtml5Interface = new AppHtml5Interface();
            // If the body is the JSON literal null, appHtml5Interface is null and is still handed
            // to the processing method below, because nothing between here and the call tests it.
            appHtml5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            
            if (tmpErrInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }

            WeChatCouponByCentProc.WeChatGetCouponByCentVerifyCode(out appInterface, appHtml5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterface).Replace("\r\n", "");
        }

        /// <summary>
        /// Returns navigation swap images for a signed WeChatNavSwapCon and passes it to
        /// WeChatNavagationProc.WeChatGetNavSwapImg. Both the navigation id and the store id must
        /// be above zero.
        /// </summary>
        private void WeChatServerGetNavSwapImg(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface appInterface = new CrmAppInterface();

            string tmpErrInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }


            AppHtml5Interface appHtml5Interface = new AppHtml5Interface();
            appHtml5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatNavSwapCon paramCon = null;
            // As in the password handler, a missing envelope or missing data leaves paramCon null
            // and produces the missing-data message instead of an exception.
            if (appHtml5Interface != null && appHtml5Interface.data != null)
                paramCon = JsonConvert.DeserializeObject<WeChatNavSwapCon>(appHtml5Interface.data.ToString());

            if (tmpErrInfo.Length == 0 && paramCon == null)
                tmpErrInfo = "非法请求：缺少必要参数data";
            if (tmpErrInfo.Length == 0)
            {
                bool checkSignRes = CrmPubUtils.CheckSign(paramCon, appHtml5Interface.timestamp, appHtml5Interface.sign, out tmpErrInfo);
                if (!checkSignRes)
                {
                    tmpErrInfo = "签名失败";
                }
            }
            // The <= 0 test rejects zero and negatives alike. Example: id 5 with storeId 0 passes
            // this check and fails the next one with the store-id message; id 0 stops here, and
            // storeId is not examined.
            if (tmpErrInfo.Length == 0 && paramCon.id <= 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数 导航id";
            }
            if (tmpErrInfo.Length == 0 && paramCon.storeId <= 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数 门店id";
            }
            if (tmpErrInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }

            WeChatNavagationProc.WeChatGetNavSwapImg(out appInterface, paramCon, appHtml5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterface).Replace("\r\n", "");
        }

        /// <summary>
        /// Checks cent pay password validity by passing the envelope directly to
        /// WeChatGiftByCentProc.WeChatGetCentPayPswValid. Like the coupon handler, it parses no
        /// data and checks no signature itself.
        /// </summary>
        private void WeChatServerGetCentPayPswValid(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface appInterface = new CrmAppInterface();

            string tmpErrInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }



            AppHtml5Interface appHtml5Interface = new AppHtml5Interface();
            appHtml5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            if (tmpErrInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }

            WeChatGiftByCentProc.WeChatGetCentPayPswValid(out appInterface, appHtml5Interface);
            // Uses the same serialization as the other handlers, so the client gets the processing
            // result without CRLF pairs.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterface).Replace("\r\n", "");
        }

        /// <summary>
        /// Fetches the member's car numbers through WeChatMyCarProc.WeChatGetMyCarNumber, passing
        /// only the envelope. No signature or field check happens here, unlike the plate submit and
        /// update handlers below that share the same processing class.
        /// </summary>
        private void WeChatServerGetMyCarNumber(string reqJsonStr, out string respJsonStr)
        {

            respJsonStr = string.Empty;

            CrmAppInterface appInterface = new CrmAppInterface();

            string tmpErrInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }



            AppHtml5Interface appHtml5Interface = new AppHtml5Interface();
            appHtml5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            if (tmpErrInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }

            WeChatMyCarProc.WeChatGetMyCarNumber(out appInterface,  appHtml5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterface).Replace("\r\n", "");
        }
        /// <summary>
        /// Returns recommendation records for a signed WeChatGetMyRecoommand via
        /// WechatGetMyRecoRecordsPro.WeChatGetMyRecoRecords. The only field rule is a nonzero hyid.
        /// </summary>
        private void WeChatServerGetMyRecoRecords(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface appInterface = new CrmAppInterface();

            string tmpErrInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }


            AppHtml5Interface appHtml5Interface = new AppHtml5Interface();
            appHtml5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetMyRecoommand paramCon = null;
            if (appHtml5Interface != null && appHtml5Interface.data != null)
                paramCon = JsonConvert.DeserializeObject<WeChatGetMyRecoommand>(appHtml5Interface.data.ToString());

            if (tmpErrInfo.Length == 0 && paramCon == null)
                tmpErrInfo = "非法请求：缺少必要参数data";
            if (tmpErrInfo.Length == 0)
            {
                bool checkSignRes = CrmPubUtils.CheckSign(paramCon, appHtml5Interface.timestamp, appHtml5Interface.sign, out tmpErrInfo);
                if (!checkSignRes)
                {
                    tmpErrInfo = "签名失败";
                }
            }
            // Unlike the > 0 tests elsewhere in this file, only exact zero is rejected here. hyid
            // 0 fails, while hyid -1 passes on to the processing method.
            if (tmpErrInfo.Length == 0 && paramCon.hyid == 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数会员id  ";
            }
            if (tmpErrInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }

            WechatGetMyRecoRecordsPro.WeChatGetMyRecoRecords(out appInterface, paramCon, appHtml5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterface).Replace("\r\n", "");
        }
        /// <summary>
        /// Fetches the car note through WeChatMyCarProc.WeChatGetCarNote, passing only the
        /// envelope, with no data parsing or signature check in this handler.
        /// </summary>
        private void WeChatServerGetCarNote(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface appInterface = new CrmAppInterface();

            string tmpErrInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }



            AppHtml5Interface appHtml5Interface = new AppHtml5Interface();
            appHtml5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            if (tmpErrInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }

            WeChatMyCarProc.WeChatGetCarNote(out appInterface,  appHtml5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterface).Replace("\r\n", "");
        }

        /// <summary>
        /// Adds a car plate. It parses a signed WeChatUpdateMyCarInfo, requires carNumber and calls
        /// WeChatMyCarProc.WeChatSubmitMyCarNumber.
        /// </summary>
        private void WeChatServerSubmitMyCarNumber(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface appInterface = new CrmAppInterface();

            string tmpErrInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }


            AppHtml5Interface appHtml5Interface = new AppHtml5Interface();
            appHtml5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatUpdateMyCarInfo paramCon = null;
            if (appHtml5Interface != null && appHtml5Interface.data != null)
                paramCon = JsonConvert.DeserializeObject<WeChatUpdateMyCarInfo>(appHtml5Interface.data.ToString());

            if (tmpErrInfo.Length == 0 && paramCon == null)
                tmpErrInfo = "非法请求：缺少必要参数data";
            if (tmpErrInfo.Length == 0)
            {
                bool checkSignRes = CrmPubUtils.CheckSign(paramCon, appHtml5Interface.timestamp, appHtml5Interface.sign, out tmpErrInfo);
                if (!checkSignRes)
                {
                    tmpErrInfo = "签名失败";
                }
            }
            // Only null or an empty string counts as missing. A plate made of spaces passes, and
            // no format check is done here.
            if (tmpErrInfo.Length == 0 && (paramCon.carNumber == null || paramCon.carNumber.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数 车牌号";
            }           

            if (tmpErrInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }

            WeChatMyCarProc.WeChatSubmitMyCarNumber(out appInterface, paramCon, appHtml5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterface).Replace("\r\n", "");
        }

        /// <summary>
        /// Replaces a car plate. It parses a signed WeChatUpdateMyCarInfo2, a different type from
        /// the submit handler, and needs both the new carNumber and the oldcarNumber before calling
        /// WeChatMyCarProc.WeChatUpdateMyCarNumber.
        /// </summary>
        private void WeChatServerUpdateMyCarNumber(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface appInterface = new CrmAppInterface();

            string tmpErrInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }


            AppHtml5Interface appHtml5Interface = new AppHtml5Interface();
            appHtml5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatUpdateMyCarInfo2 paramCon = null;
            if (appHtml5Interface != null && appHtml5Interface.data != null)
                paramCon = JsonConvert.DeserializeObject<WeChatUpdateMyCarInfo2>(appHtml5Interface.data.ToString());

            if (tmpErrInfo.Length == 0 && paramCon == null)
                tmpErrInfo = "非法请求：缺少必要参数data";
            if (tmpErrInfo.Length == 0)
            {
                bool checkSignRes = CrmPubUtils.CheckSign(paramCon, appHtml5Interface.timestamp, appHtml5Interface.sign, out tmpErrInfo);
                if (!checkSignRes)
                {
                    tmpErrInfo = "签名失败";
                }
            }
            if (tmpErrInfo.Length == 0 && (paramCon.carNumber == null || paramCon.carNumber.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数 车牌号";
            }
            // oldcarNumber is tested only after carNumber passes. When both are empty, the client
            // sees just the new-plate message.
            if (tmpErrInfo.Length == 0 && (paramCon.oldcarNumber == null || paramCon.oldcarNumber.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数 旧车牌号";
            }

            if (tmpErrInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }

            WeChatMyCarProc.WeChatUpdateMyCarNumber(out appInterface, paramCon, appHtml5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterface).Replace("\r\n", "");
        }
        /// <summary>
        /// Looks up the money value of points for a signed WeChatjifenmoney via
        /// WeChatMyCarProc.WeChatfindJifenMoney. VipType, StoreId and HYID must each be above zero,
        /// checked in that order.
        /// </summary>
        private void WeChatServerfindJifenMoney(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface appInterface = new CrmAppInterface();

            string tmpErrInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }


            AppHtml5Interface appHtml5Interface = new AppHtml5Interface();
            appHtml5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatjifenmoney paramCon = null;
            if (appHtml5Interface != null && appHtml5Interface.data != null)
                paramCon = JsonConvert.DeserializeObject<WeChatjifenmoney>(appHtml5Interface.data.ToString());

            if (tmpErrInfo.Length == 0 && paramCon == null)
                tmpErrInfo = "非法请求：缺少必要参数data";
            if (tmpErrInfo.Length == 0)
            {
                bool checkSignRes = CrmPubUtils.CheckSign(paramCon, appHtml5Interface.timestamp, appHtml5Interface.sign, out tmpErrInfo);
                if (!checkSignRes)
                {
                    tmpErrInfo = "签名失败";
                }
            }
            // Example: VipType 1, StoreId 0, HYID 0 yields only the store-ID message, because the
            // HYID check is skipped once tmpErrInfo is set.
            if (tmpErrInfo.Length == 0 && paramCon.VipType <= 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数 卡类型";
            }
            if (tmpErrInfo.Length == 0 && paramCon.StoreId <= 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数 门店ID";
            }
            if (tmpErrInfo.Length == 0 && paramCon.HYID <= 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数 会员ID";
            }


            if (tmpErrInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }

            WeChatMyCarProc.WeChatfindJifenMoney(out appInterface, paramCon, appHtml5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterface).Replace("\r\n", "");
        }

        /// <summary>
        /// Submits a parking payment made with points. It parses a signed WeChatSubmitParkJifen and
        /// demands nine fields before WeChatMyCarProc.WeChatSubmitParkingPaymentJifen runs. gzid,
        /// storeId, point, je and parkhour must be positive, and orderno, plateno, entertime and
        /// endtime must be non-empty.
        /// </summary>
        private void WeChatServerSubmitParkingPaymentJifen(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface appInterface = new CrmAppInterface();

            string tmpErrInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }


            AppHtml5Interface appHtml5Interface = new AppHtml5Interface();
            appHtml5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatSubmitParkJifen paramCon = null;
            if (appHtml5Interface != null && appHtml5Interface.data != null)
                paramCon = JsonConvert.DeserializeObject<WeChatSubmitParkJifen>(appHtml5Interface.data.ToString());

            if (tmpErrInfo.Length == 0 && paramCon == null)
                tmpErrInfo = "非法请求：缺少必要参数data";
            if (tmpErrInfo.Length == 0)
            {
                bool checkSignRes = CrmPubUtils.CheckSign(paramCon, appHtml5Interface.timestamp, appHtml5Interface.sign, out tmpErrInfo);
                if (!checkSignRes)
                {
                    tmpErrInfo = "签名失败";
                }
            }
            if (tmpErrInfo.Length == 0 && paramCon.gzid <= 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数规则ID";
            }
            if (tmpErrInfo.Length == 0 && paramCon.storeId <= 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数门店Id";
            }
            // point and je must both be positive on their own. point 100 with je 0 fails on the
            // amount check, and point 0 fails here before je is looked at.
            if (tmpErrInfo.Length == 0 && paramCon.point <= 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数 兑换积分";
            }
            if (tmpErrInfo.Length == 0 && paramCon.je <= 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数 兑换金额";
            }

            if (tmpErrInfo.Length == 0 && (paramCon.orderno == null || paramCon.orderno.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数orderno";
            }
            if (tmpErrInfo.Length == 0 && (paramCon.plateno == null || paramCon.plateno.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数plateno";
            }
            // entertime and endtime are checked only for presence. This handler does not parse
            // them or compare one with the other.
            if (tmpErrInfo.Length == 0 && (paramCon.entertime == null || paramCon.entertime.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数entertime";
            }
            if (tmpErrInfo.Length == 0 && (paramCon.endtime == null || paramCon.endtime.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数endtime";
            }
            // parkhour is compared with zero rather than tested for emptiness, so a value of 0
            // fails with the parking-duration message.
            if (tmpErrInfo.Length == 0 && paramCon.parkhour <= 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数停车时长";
            }

            if (tmpErrInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }

            WeChatMyCarProc.WeChatSubmitParkingPaymentJifen(out appInterface, paramCon, appHtml5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterface).Replace("\r\n", "");
        }
        /// <summary>
        /// Reports a failed points parking payment. It uses the same WeChatSubmitParkJifen type and
        /// the same nine checks in the same order as the handler above, and differs only in calling
        /// WeChatMyCarProc.WeChatSubmitParkingPaymentJifenFail. A change to one validation list
        /// does not carry over to the other.
        /// </summary>
        private void WeChatServerSubmitParkingPaymentJifenFail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface appInterface = new CrmAppInterface();

            string tmpErrInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }


            AppHtml5Interface appHtml5Interface = new AppHtml5Interface();
            appHtml5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatSubmitParkJifen paramCon = null;
            if (appHtml5Interface != null && appHtml5Interface.data != null)
                paramCon = JsonConvert.DeserializeObject<WeChatSubmitParkJifen>(appHtml5Interface.data.ToString());

            if (tmpErrInfo.Length == 0 && paramCon == null)
                tmpErrInfo = "非法请求：缺少必要参数data";
            if (tmpErrInfo.Length == 0)
            {
                bool checkSignRes = CrmPubUtils.CheckSign(paramCon, appHtml5Interface.timestamp, appHtml5Interface.sign, out tmpErrInfo);
                if (!checkSignRes)
                {
                    tmpErrInfo = "签名失败";
                }
            }
            if (tmpErrInfo.Length == 0 && paramCon.gzid <= 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数规则ID";
            }
            if (tmpErrInfo.Length == 0 && paramCon.storeId <= 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数门店Id";
            }
            if (tmpErrInfo.Length == 0 && paramCon.point <= 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数 兑换积分";
            }
            if (tmpErrInfo.Length == 0 && paramCon.je <= 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数 兑换金额";
            }

            if (tmpErrInfo.Length == 0 && (paramCon.orderno == null || paramCon.orderno.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数orderno";
            }
            if (tmpErrInfo.Length == 0 && (paramCon.plateno == null || paramCon.plateno.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数plateno";
            }
            if (tmpErrInfo.Length == 0 && (paramCon.entertime == null || paramCon.entertime.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数entertime";
            }
            if (tmpErrInfo.Length == 0 && (paramCon.endtime == null || paramCon.endtime.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数endtime";
            }
            if (tmpErrInfo.Length == 0 && paramCon.parkhour <= 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数停车时长";
            }

            if (tmpErrInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }

            // A request rejected by any check above never reaches this call, so the processing
            // method sees only fully populated parameters.
            WeChatMyCarProc.WeChatSubmitParkingPaymentJifenFail(out appInterface, paramCon, appHtml5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterface).Replace("\r\n", "");
        }

        /// <summary>
        /// Records a successful parking payment. It parses a signed WeChatPaySuccessCode and checks
        /// seven fields in order before WeChatMyCarProc.WeChatSubmitParkingPaymentSucccess runs:
        /// code, plateNo, freeMoney, freeTime, entryTime, parking_hour and orderNo.
        /// </summary>
        private void WeChatServerSubmitParkingPaymentSucccess(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface appInterface = new CrmAppInterface();

            string tmpErrInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }


            AppHtml5Interface appHtml5Interface = new AppHtml5Interface();
            appHtml5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatPaySuccessCode paramCon = null;
            if (appHtml5Interface != null && appHtml5Interface.data != null)
                paramCon = JsonConvert.DeserializeObject<WeChatPaySuccessCode>(appHtml5Interface.data.ToString());

            if (tmpErrInfo.Length == 0 && paramCon == null)
                tmpErrInfo = "非法请求：缺少必要参数data";

            if (tmpErrInfo.Length == 0)
            {
                bool checkSignRes = CrmPubUtils.CheckSign(paramCon, appHtml5Interface.timestamp, appHtml5Interface.sign, out tmpErrInfo);
                if (!checkSignRes)
                {
                    tmpErrInfo = "签名失败";
                }
            }
            if (tmpErrInfo.Length == 0 && (paramCon.code == null || paramCon.code.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数 微信流水号";
            }
            if (tmpErrInfo.Length == 0 && (paramCon.plateNo == null || paramCon.plateNo.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数 车牌号";
            }
            // Only negative values are rejected, so freeMoney 0 passes while -1 fails. This
            // differs from the > 0 rules used for je in the points handlers.
            if (tmpErrInfo.Length == 0 && paramCon.freeMoney < 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数 减免金额";
            }
            if (tmpErrInfo.Length == 0 && (paramCon.freeTime == null || paramCon.freeTime.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数 减免时长";
            }
            if (tmpErrInfo.Length == 0 && (paramCon.entryTime == null || paramCon.entryTime.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数 入场时间";
            }
            // parking_hour is checked for null or empty like the other text fields, not compared
            // with zero as parkhour is in the points handlers.
            if (tmpErrInfo.Length == 0 && (paramCon.parking_hour == null || paramCon.parking_hour.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数 停车时间";
            }
            if (tmpErrInfo.Length == 0 && (paramCon.orderNo == null || paramCon.orderNo.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数 账单号";
            }
            if (tmpErrInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }

            WeChatMyCarProc.WeChatSubmitParkingPaymentSucccess(out appInterface, paramCon, appHtml5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterface).Replace("\r\n", "");
        }

        /// <summary>
        /// Records a failed parking payment. It uses the same WeChatPaySuccessCode type and the
        /// same seven checks as the success handler, adds an eighth check on freeDetail, and calls
        /// WeChatMyCarProc.WeChatSubmitParkingPaymentFail.
        /// </summary>
        private void WeChatServerSubmitParkingPaymentFail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface appInterface = new CrmAppInterface();

            string tmpErrInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }


            AppHtml5Interface appHtml5Interface = new AppHtml5Interface();
            appHtml5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatPaySuccessCode paramCon = null;
            if (appHtml5Interface != null && appHtml5Interface.data != null)
                paramCon = JsonConvert.DeserializeObject<WeChatPaySuccessCode>(appHtml5Interface.data.ToString());

            if (tmpErrInfo.Length == 0 && paramCon == null)
                tmpErrInfo = "非法请求：缺少必要参数data";

            if (tmpErrInfo.Length == 0)
            {
                bool checkSignRes = CrmPubUtils.CheckSign(paramCon, appHtml5Interface.timestamp, appHtml5Interface.sign, out tmpErrInfo);
                if (!checkSignRes)
                {
                    tmpErrInfo = "签名失败";
                }
            }
            if (tmpErrInfo.Length == 0 && (paramCon.code == null || paramCon.code.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数 微信流水号";
            }
            if (tmpErrInfo.Length == 0 && (paramCon.plateNo == null || paramCon.plateNo.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数 车牌号";
            }
            if (tmpErrInfo.Length == 0 && paramCon.freeMoney < 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数 减免金额";
            }
            if (tmpErrInfo.Length == 0 && (paramCon.freeTime == null || paramCon.freeTime.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数 减免时长";
            }
            if (tmpErrInfo.Length == 0 && (paramCon.entryTime == null || paramCon.entryTime.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数 入场时间";
            }
            if (tmpErrInfo.Length == 0 && (paramCon.parking_hour == null || paramCon.parking_hour.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数 停车时间";
            }
            if (tmpErrInfo.Length == 0 && (paramCon.orderNo == null || paramCon.orderNo.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数 账单号";
            }
            // freeDetail is required only here. A payload the success handler accepts with an
            // empty freeDetail fails at this step with the discount-detail message.
            if (tmpErrInfo.Length == 0 && (paramCon.freeDetail == null || paramCon.freeDetail.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数 减免详情";
            }

            if (tmpErrInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }

            WeChatMyCarProc.WeChatSubmitParkingPaymentFail(out appInterface, paramCon, appHtml5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterface).Replace("\r\n", "");
        }

        /// <summary>
        /// Handles another parking-payment failure path with the smaller WeChatPayCode type. After
        /// the signature check, only code must be non-empty before
        /// WeChatMyCarProc.WeChatSubmitParkingPaymentFailed is called.
        /// </summary>
        private void WeChatServerSubmitParkingPaymentFailed(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface appInterface = new CrmAppInterface();

            string tmpErrInfo = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                tmpErrInfo = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }


            AppHtml5Interface appHtml5Interface = new AppHtml5Interface();
            appHtml5Interface = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatPayCode paramCon = null;
            if (appHtml5Interface != null && appHtml5Interface.data != null)
                paramCon = JsonConvert.DeserializeObject<WeChatPayCode>(appHtml5Interface.data.ToString());

            if (tmpErrInfo.Length == 0 && paramCon == null)
                tmpErrInfo = "非法请求：缺少必要参数data";
            if (tmpErrInfo.Length == 0)
            {
                bool checkSignRes = CrmPubUtils.CheckSign(paramCon, appHtml5Interface.timestamp, appHtml5Interface.sign, out tmpErrInfo);
                if (!checkSignRes)
                {
                    tmpErrInfo = "签名失败";
                }
            }
            // This is the only field rule in this handler. Plate, amounts and times are neither
            // read nor required here, unlike the two WeChatPaySuccessCode handlers above.
            if (tmpErrInfo.Length == 0 && (paramCon.code == null || paramCon.code.Length == 0))
            {
                tmpErrInfo = "非法请求：缺少必要参数 微信流水号";
            }
          
            if (tmpErrInfo.Length > 0)
            {
                respJsonStr = SpellFailJson(2, tmpErrInfo);
                return;
            }

            WeChatMyCarProc.WeChatSubmitParkingPaymentFailed(out appInterface, paramCon, appHtml5Interface);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appInterface).Replace("\r\n", "");
        }
    }
}
