/*
 * Handles WeChat requests for surveys, games, promotions, reservations and stores. Each method
 * takes the raw request body as JSON and rejects an empty body, then parses it into an
 * AppHtml5Interface envelope. Most methods also parse the envelope's data into a typed parameter
 * object, check its signature against the envelope's timestamp and sign, and check one required
 * field. A Proc method then fills a CrmAppInterface through an out parameter, and that object is
 * serialized and returned through respJsonStr. retMsg holds the first error found, and any error
 * ends the call with SpellFailJson(2, retMsg) before the Proc runs.
 */
using BravaLia.Crm.AppServer;
using System;
using System.Web;

namespace CrmAppServerWeb
{
    /// <summary>
    /// 提供CRM客户端沟通接口
    /// </summary>
    public partial class WeChatInterface : IHttpHandler
    {
        /// <summary>
        /// 微信调查问卷
        /// </summary>
        /// <param name="reqJsonStr">入参类型数据</param>
        /// <param name="respJsonStr">出参类型数据</param>
        private void WeChatServerGetMySurvey(string reqJsonStr, out string respJsonStr)
        {
            // respJsonStr is set at once so the out parameter has a value on every return path,
            // the early failure returns included.
            respJsonStr = string.Empty;
            CrmAppInterface interfaceObj = new CrmAppInterface();
            string retMsg = string.Empty;

            // A null or zero-length body is turned away before any parsing. The reply carries code
            // 2 and the fixed missing-parameter message, and nothing is deserialized.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            AppHtml5Interface reqObj = new AppHtml5Interface();
            // The body becomes the envelope object. This method reads no typed data block and
            // makes no signature check of its own: the envelope goes whole to the survey Proc.
            reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (retMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            //获取调查问卷
            WeChatMySurveyProc.WeChatGetMySurvey(out interfaceObj, reqObj);

            // Json_ToShortDateString turns the Proc's result into JSON. Every "\r\n" pair is then
            // removed so the reply is a single line; a lone "\n" is left as it is.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceObj).Replace("\r\n", "");
        }

        /// <summary>
        /// 微信提交调查问卷
        /// </summary>
        /// <param name="reqJsonStr">入参类型数据</param>
        /// <param name="respJsonStr">出参类型数据</param>
        private void WeChatServerSubmitMySurvey(string reqJsonStr, out string respJsonStr)
        {
            // The output is empty until one of the branches below assigns a success or failure
            // JSON string.
            respJsonStr = string.Empty;
            CrmAppInterface interfaceObj = new CrmAppInterface();
            string retMsg = string.Empty;

            // Same empty-body gate as the other handlers: a null or "" body fails with code 2
            // before deserialization.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            AppHtml5Interface reqObj = new AppHtml5Interface();
            // The body is parsed into the envelope. It holds the timestamp and sign used by the
            // signature check, plus the data block parsed next.
            reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSubmitSurveyInfo info = null;
            // data is parsed only when both the envelope and its data are non-null. Its string
            // form is parsed a second time into WeChatSubmitSurveyInfo, so a missing envelope and
            // a missing data block both leave info null.
            if (reqObj != null && reqObj.data != null)
            {
                info = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatSubmitSurveyInfo>(reqObj.data.ToString());
            }

            // retMsg acts as a "first error wins" flag: each check below runs only while it is
            // still empty. Example: when data is missing, retMsg gets the data message, and the
            // sign, billId and items checks are all skipped.
            if (retMsg.Length == 0 && info == null)
            {
                retMsg = "非法请求：缺少必要参数data";
            }

            if (retMsg.Length == 0)
            {
                //检查签名
                bool isOk = CrmPubUtils.CheckSign(info, reqObj.timestamp, reqObj.sign, out retMsg);
                // CheckSign is reached only with info non-null, which also means reqObj is
                // non-null, so its timestamp and sign can be read. The out message from CheckSign
                // replaces retMsg. On false, that message gives way to the fixed signature-failure
                // text.
                if (!isOk)
                {
                    retMsg = "签名失败";
                }
            }

            // info cannot be null here: a null info would already have set retMsg, and the &&
            // stops before billId is read. billId must be at least 1, so 0 or -5 fails and 1
            // passes.
            if (retMsg.Length == 0 && info.billId <= 0)
            {
                retMsg = "非法请求：缺少必要参数billId";
            }

            // Only a null items is rejected. An empty but non-null collection passes and reaches
            // the submit Proc.
            if (retMsg.Length == 0 && info.items == null)
            {
                retMsg = "非法请求：缺少必要参数items";
            }

            // When this branch is passed, the submit Proc gets a non-null info with billId >= 1
            // and non-null items. It also gets CheckSign's verdict of true.
            if (retMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            //提交调查问卷
            WeChatMySurveyProc.WeChatSubmitMySurvey(out interfaceObj, info, reqObj);

            // The submit result is serialized the same way as every other reply in this class:
            // short-date JSON with CRLF pairs removed.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceObj).Replace("\r\n", "");
        }

        /// <summary>
        /// 微信查询游戏记录
        /// </summary>
        /// <param name="reqJsonStr">入参类型数据</param>
        /// <param name="respJsonStr">出参类型数据</param>
        private void WeChatServerGetGameRecord(string reqJsonStr, out string respJsonStr)
        {
            // The game-record handler follows the plain pattern: empty-body check, envelope parse,
            // then a direct Proc call.
            respJsonStr = string.Empty;
            CrmAppInterface interfaceObj = new CrmAppInterface();
            string retMsg = string.Empty;

            // A null or empty body is the only input this method rejects itself.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            AppHtml5Interface reqObj = new AppHtml5Interface();
            // The envelope goes unchanged to the game-record Proc. No data block is parsed and no
            // signature is checked in this method.
            reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (retMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            //获取游戏
            WeChatGameProc.WeChatGetGameRecod(out interfaceObj, reqObj);

            // The Proc's out object becomes the single-line JSON reply.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceObj).Replace("\r\n", "");
        }

        /// <summary>
        /// 微信查询游戏记录
        /// </summary>
        /// <param name="reqJsonStr">入参类型数据</param>
        /// <param name="respJsonStr">出参类型数据</param>
        private void WeChatServerGetGamePrizeRecord(string reqJsonStr, out string respJsonStr)
        {
            // The prize-record handler gates only on whether a data object can be read from the
            // request.
            respJsonStr = string.Empty;
            CrmAppInterface interfaceObj = new CrmAppInterface();
            string retMsg = string.Empty;

            WeChatGetGamePrizeRecord info = null;
            AppHtml5Interface reqObj = new AppHtml5Interface();
            // The body goes straight to deserialization here, with no empty-body test ahead of it.
            // The first gate is whether the envelope's data yields a WeChatGetGamePrizeRecord.
            reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (reqObj != null && reqObj.data != null)
            {
                // data's string form is parsed again into the typed prize-record parameter, which
                // is passed to the Proc with the envelope.
                info = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatGetGamePrizeRecord>(reqObj.data.ToString());
            }

            // Only a null info is rejected. No signature or field check follows, so any non-null
            // data object reaches the Proc.
            if (retMsg.Length == 0 && info == null)
            {
                retMsg = "非法请求：缺少必要参数data";
            }

            // This branch fires only for the missing-data case set just above.
            if (retMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            //获取游戏
            WeChatGameProc.WeChatGetGamePrizeRecord(out interfaceObj, reqObj, info);

            // The prize-record result is serialized and stripped of CRLF pairs like every other
            // reply.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceObj).Replace("\r\n", "");
        }

        /// <summary>
        /// 微信获取优惠活动列表
        /// </summary>
        /// <param name="reqJsonStr">入参类型数据</param>
        /// <param name="respJsonStr">出参类型数据</param>
        private void WeChatServerGetNewPromotion(string reqJsonStr, out string respJsonStr)
        {
            // The promotion-list handler parses only the envelope and passes it whole to the Proc.
            respJsonStr = string.Empty;
            CrmAppInterface interfaceObj = new CrmAppInterface();
            string retMsg = string.Empty;

            // A null or empty body fails with code 2 before parsing.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            AppHtml5Interface reqObj = new AppHtml5Interface();
            // No typed data and no signature check here; the promotion-list Proc gets the envelope
            // exactly as parsed.
            reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (retMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            //获取优惠活动列表
            WeChatNewPromotionProc.WeChatGetNewPromotion(out interfaceObj, reqObj);

            // The promotion list is returned as one-line JSON.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceObj).Replace("\r\n", "");
        }

        /// <summary>
        /// 微信获取优惠活动信息
        /// </summary>
        /// <param name="reqJsonStr">入参类型数据</param>
        /// <param name="respJsonStr">出参类型数据</param>
        private void WeChatServerGetNewPromotionDetail(string reqJsonStr, out string respJsonStr)
        {
            // The promotion-detail handler requires signed data that carries a positive id.
            respJsonStr = string.Empty;
            CrmAppInterface interfaceObj = new CrmAppInterface();
            string retMsg = string.Empty;

            // The empty-body gate comes before any parsing, so the deserializer never sees a null
            // body.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            AppHtml5Interface reqObj = new AppHtml5Interface();
            // The envelope supplies timestamp and sign for the check below, and the data block for
            // the id.
            reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatConditionOfId info = null;
            if (reqObj != null && reqObj.data != null)
            {
                // WeChatConditionOfId is the id-only parameter. The reservation-detail and
                // store-detail handlers in this class use the same type.
                info = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatConditionOfId>(reqObj.data.ToString());
            }

            if (retMsg.Length == 0 && info == null)
            {
                // A missing envelope or missing data block ends up here, and every later check is
                // then skipped.
                retMsg = "非法请求：缺少必要参数data";
            }

            if (retMsg.Length == 0)
            {
                //检查签名
                bool isOk = CrmPubUtils.CheckSign(info, reqObj.timestamp, reqObj.sign, out retMsg);
                // On a false verdict the fixed signature-failure message replaces whatever
                // CheckSign wrote to retMsg.
                if (!isOk)
                {
                    retMsg = "签名失败";
                }
            }

            // The promotion id must be positive: id 0 or -1 fails with the id message, while id 1
            // passes to the detail Proc.
            if (retMsg.Length == 0 && info.id <= 0)
            {
                retMsg = "非法请求：缺少必要参数id";
            }

            if (retMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            //获取优惠活动信息
            WeChatNewPromotionProc.WeChatGetNewPromotionDetail(out interfaceObj, info, reqObj);

            // The detail result is serialized to short-date JSON without CRLF pairs.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceObj).Replace("\r\n", "");
        }

        /// <summary>
        /// 微信获取预约分类列表
        /// </summary>
        /// <param name="reqJsonStr">入参类型数据</param>
        /// <param name="respJsonStr">出参类型数据</param>
        private void WeChatServerGetReservationList(string reqJsonStr, out string respJsonStr)
        {
            // The reservation-list handler takes a signed WeChatConditionOfId2 whose id may be
            // zero.
            respJsonStr = string.Empty;
            CrmAppInterface interfaceObj = new CrmAppInterface();
            string retMsg = string.Empty;

            // A null or empty body fails before parsing.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            AppHtml5Interface reqObj = new AppHtml5Interface();
            // The envelope's timestamp and sign feed the signature check; its data holds the
            // category parameter.
            reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatConditionOfId2 info = null;
            if (reqObj != null && reqObj.data != null)
            {
                // WeChatConditionOfId2 is a different class from WeChatConditionOfId. Here only
                // its id is read before the Proc.
                info = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatConditionOfId2>(reqObj.data.ToString());
            }

            if (retMsg.Length == 0 && info == null)
            {
                // A null info sets retMsg, which keeps the signature and id checks from touching a
                // null reference.
                retMsg = "非法请求：缺少必要参数data";
            }

            if (retMsg.Length == 0)
            {
                //检查签名
                bool isOk = CrmPubUtils.CheckSign(info, reqObj.timestamp, reqObj.sign, out retMsg);
                // A failed signature gets the fixed failure message no matter what CheckSign
                // reported.
                if (!isOk)
                {
                    retMsg = "签名失败";
                }
            }

            // The test is id < 0, so 0 is accepted: id 0 reaches the list Proc, and id -1 is
            // rejected. The detail handlers, by contrast, require id >= 1.
            if (retMsg.Length == 0 && info.id < 0)
            {
                retMsg = "非法请求：缺少必要参数分类id";
            }

            if (retMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            //获取预约列表
            WeChatReservationProc.WeChatGetReservationList(out interfaceObj, info, reqObj);

            // The reservation list is returned as one-line JSON.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceObj).Replace("\r\n", "");
        }

        /// <summary>
        /// 微信获取预约分类列表
        /// </summary>
        /// <param name="reqJsonStr">入参类型数据</param>
        /// <param name="respJsonStr">出参类型数据</param>
        private void WeChatServerGetReservationListMC(string reqJsonStr, out string respJsonStr)
        {
            // This handler matches the reservation-list handler step for step; only the Proc it
            // calls differs.
            respJsonStr = string.Empty;
            CrmAppInterface interfaceObj = new CrmAppInterface();
            string retMsg = string.Empty;

            // A null or empty body is the first gate.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            AppHtml5Interface reqObj = new AppHtml5Interface();
            // The envelope is parsed for its timestamp, sign and data.
            reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatConditionOfId2 info = null;
            if (reqObj != null && reqObj.data != null)
            {
                // data becomes WeChatConditionOfId2, the same parameter type as in the non-MC list
                // handler.
                info = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatConditionOfId2>(reqObj.data.ToString());
            }

            if (retMsg.Length == 0 && info == null)
            {
                retMsg = "非法请求：缺少必要参数data";
            }

            if (retMsg.Length == 0)
            {
                //检查签名
                bool isOk = CrmPubUtils.CheckSign(info, reqObj.timestamp, reqObj.sign, out retMsg);
                // The failure branch replaces CheckSign's out message with the fixed
                // signature-failure text.
                if (!isOk)
                {
                    retMsg = "签名失败";
                }
            }

            // Zero is a valid category id here too: id 0 passes and only negative ids fail.
            if (retMsg.Length == 0 && info.id < 0)
            {
                retMsg = "非法请求：缺少必要参数分类id";
            }

            if (retMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            //获取预约列表
            WeChatReservationProc.WeChatGetReservationListMC(out interfaceObj, info, reqObj);

            // The result of the MC list Proc is serialized like the others.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceObj).Replace("\r\n", "");
        }

        /// <summary>
        /// 微信获取预约信息
        /// </summary>
        /// <param name="reqJsonStr">入参类型数据</param>
        /// <param name="respJsonStr">出参类型数据</param>
        private void WeChatServerGetReservationDetail(string reqJsonStr, out string respJsonStr)
        {
            // The reservation-detail handler requires a signed id of at least 1.
            respJsonStr = string.Empty;
            CrmAppInterface interfaceObj = new CrmAppInterface();
            string retMsg = string.Empty;

            // A null or empty body fails before deserialization.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            AppHtml5Interface reqObj = new AppHtml5Interface();
            // The envelope is parsed first, and its data block is read next.
            reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatConditionOfId info = null;
            if (reqObj != null && reqObj.data != null)
            {
                // The id parameter type is shared with the promotion-detail and store-detail
                // handlers.
                info = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatConditionOfId>(reqObj.data.ToString());
            }

            if (retMsg.Length == 0 && info == null)
            {
                retMsg = "非法请求：缺少必要参数data";
            }

            if (retMsg.Length == 0)
            {
                //检查签名
                bool isOk = CrmPubUtils.CheckSign(info, reqObj.timestamp, reqObj.sign, out retMsg);
                // Only a true result from CheckSign lets the id check and the Proc run.
                if (!isOk)
                {
                    retMsg = "签名失败";
                }
            }

            // The reservation id must be at least 1; id 0 fails here, unlike in the list handlers.
            if (retMsg.Length == 0 && info.id <= 0)
            {
                retMsg = "非法请求：缺少必要参数id";
            }

            if (retMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            //获取预约信息
            WeChatReservationProc.WeChatGetReservationDetail(out interfaceObj, info, reqObj);

            // The detail result goes out as one-line JSON.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceObj).Replace("\r\n", "");
        }

        /// <summary>
        /// 微信获取预约信息
        /// </summary>
        /// <param name="reqJsonStr">入参类型数据</param>
        /// <param name="respJsonStr">出参类型数据</param>
        private void WeChatServerGetReservationDetailMC(string reqJsonStr, out string respJsonStr)
        {
            // This handler matches the reservation-detail handler step for step; only the Proc it
            // calls differs.
            respJsonStr = string.Empty;
            CrmAppInterface interfaceObj = new CrmAppInterface();
            string retMsg = string.Empty;

            // A null or empty body fails with code 2.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            AppHtml5Interface reqObj = new AppHtml5Interface();
            // The envelope supplies the signature fields and the data block.
            reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatConditionOfId info = null;
            if (reqObj != null && reqObj.data != null)
            {
                // data is parsed into the id-only parameter.
                info = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatConditionOfId>(reqObj.data.ToString());
            }

            if (retMsg.Length == 0 && info == null)
            {
                retMsg = "非法请求：缺少必要参数data";
            }

            if (retMsg.Length == 0)
            {
                //检查签名
                bool isOk = CrmPubUtils.CheckSign(info, reqObj.timestamp, reqObj.sign, out retMsg);
                // A false verdict from CheckSign becomes the fixed signature-failure message.
                if (!isOk)
                {
                    retMsg = "签名失败";
                }
            }

            // Same positive-id rule as the non-MC detail handler: 0 or below fails.
            if (retMsg.Length == 0 && info.id <= 0)
            {
                retMsg = "非法请求：缺少必要参数id";
            }

            if (retMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            //获取预约信息
            WeChatReservationProc.WeChatGetReservationDetailMC(out interfaceObj, info, reqObj);

            // The MC detail result is serialized the same way.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceObj).Replace("\r\n", "");
        }

        /// <summary>
        /// 微信判断预约人数
        /// </summary>
        /// <param name="reqJsonStr">入参类型数据</param>
        /// <param name="respJsonStr">出参类型数据</param>
        private void WeChatServerGetReservationStatus(string reqJsonStr, out string respJsonStr)
        {
            // This handler checks a requested participant count before passing it to the
            // reservation Proc.
            respJsonStr = string.Empty;
            CrmAppInterface interfaceObj = new CrmAppInterface();
            string retMsg = string.Empty;

            // A null or empty body is rejected first.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            AppHtml5Interface reqObj = new AppHtml5Interface();
            // The envelope holds the signature fields and the count data.
            reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSubmitReservationNumber info = null;
            if (reqObj != null && reqObj.data != null)
            {
                // WeChatSubmitReservationNumber is parsed from data. Only its number field is
                // checked in this method; any other fields pass straight through to the Proc.
                info = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatSubmitReservationNumber>(reqObj.data.ToString());
            }

            if (retMsg.Length == 0 && info == null)
            {
                retMsg = "非法请求：缺少必要参数data";
            }

            if (retMsg.Length == 0)
            {
                //检查签名
                bool isOk = CrmPubUtils.CheckSign(info, reqObj.timestamp, reqObj.sign, out retMsg);
                if (!isOk)
                {
                    // A failed signature stops the request before the count is looked at.
                    retMsg = "签名失败";
                }
            }

            // number must be at least 1: a count of 0 or -2 fails with the participant-count
            // message, and 1 or more reaches the status Proc.
            if (retMsg.Length == 0 && info.number <= 0)
            {
                retMsg = "非法请求：缺少必要参数 参加人数";
            }

            if (retMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            //判断预约人数
            WeChatReservationProc.WeChatGetReservationStatus(out interfaceObj, info, reqObj);

            // The status result is returned as one-line JSON.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceObj).Replace("\r\n", "");
        }

        /// <summary>
        /// 微信我的预约
        /// </summary>
        /// <param name="reqJsonStr">入参类型数据</param>
        /// <param name="respJsonStr">出参类型数据</param>
        private void WeChatServerGetMyReservations(string reqJsonStr, out string respJsonStr)
        {
            // The my-reservations handler checks only for an empty body and passes the envelope
            // on.
            respJsonStr = string.Empty;
            CrmAppInterface interfaceObj = new CrmAppInterface();
            string retMsg = string.Empty;

            // A null or empty body is the only case this method rejects.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            AppHtml5Interface reqObj = new AppHtml5Interface();
            // The envelope goes whole to the my-reservations Proc. Nothing in data is parsed or
            // signature-checked here.
            reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (retMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            //获取我的预约
            WeChatReservationProc.WeChatGetMyReservations(out interfaceObj, reqObj);

            // The reservation list is serialized to short-date JSON without CRLF pairs.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceObj).Replace("\r\n", "");
        }

        /// <summary>
        /// 微信预约提交
        /// </summary>
        /// <param name="reqJsonStr">入参类型数据</param>
        /// <param name="respJsonStr">出参类型数据</param>
        private void WeChatServerSubscribeReservation(string reqJsonStr, out string respJsonStr)
        {
            // The reservation-submit handler needs signed SubscribeReservationParam data with a
            // positive id.
            respJsonStr = string.Empty;
            CrmAppInterface interfaceObj = new CrmAppInterface();
            string retMsg = string.Empty;

            // A null or empty body fails before parsing.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            AppHtml5Interface reqObj = new AppHtml5Interface();
            // The envelope's timestamp and sign are checked against the parsed parameter below.
            reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            SubscribeReservationParam info = null;
            if (reqObj != null && reqObj.data != null)
            {
                // data becomes SubscribeReservationParam. Only its id is validated here; its other
                // fields are passed to the Proc unchecked.
                info = Newtonsoft.Json.JsonConvert.DeserializeObject<SubscribeReservationParam>(reqObj.data.ToString());
            }

            if (retMsg.Length == 0 && info == null)
            {
                // Missing data sets the first error, so the sign and id checks are skipped.
                retMsg = "非法请求：缺少必要参数data";
            }

            if (retMsg.Length == 0)
            {
                //检查签名
                bool isOk = CrmPubUtils.CheckSign(info, reqObj.timestamp, reqObj.sign, out retMsg);
                if (!isOk)
                {
                    // A failed signature sets the fixed failure message, and the submission never
                    // reaches the Proc.
                    retMsg = "签名失败";
                }
            }

            // The id must be at least 1; id 0 is refused with the id message.
            if (retMsg.Length == 0 && info.id <= 0)
            {
                retMsg = "非法请求：缺少必要参数id";
            }

            if (retMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            //预约提交
            WeChatReservationProc.WeChatSubscribeReservation(out interfaceObj, info, reqObj);

            // The submit result goes out as one-line JSON.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceObj).Replace("\r\n", "");
        }

        /// <summary>
        /// 微信推送接口
        /// </summary>
        /// <param name="reqJsonStr">入参类型数据</param>
        /// <param name="respJsonStr">出参类型数据</param>
        private void WeChatServerGetSubscribeReservations(string reqJsonStr, out string respJsonStr)
        {
            // The subscribed-reservations handler has the shortest path in this class: an
            // empty-body check, then a direct Proc call.
            respJsonStr = string.Empty;
            CrmAppInterface interfaceObj = new CrmAppInterface();
            string retMsg = string.Empty;

            // Only a null or empty body can fail in this method.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            AppHtml5Interface reqObj = new AppHtml5Interface();
            // The envelope is passed straight on. No data block is parsed, no signature is
            // checked, and no error branch follows the parse.
            reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            //获取已预约列表
            WeChatReservationProc.WeChatGetSubscribeReservations(out interfaceObj, reqObj);

            // The subscribed list is serialized and stripped of CRLF pairs.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceObj).Replace("\r\n", "");
        }

        /// <summary>
        /// 微信获取门店列表
        /// </summary>
        /// <param name="reqJsonStr">入参类型数据</param>
        /// <param name="respJsonStr">出参类型数据</param>
        private void WeChatServerGetStoreInfoAPP(string reqJsonStr, out string respJsonStr)
        {
            // The app store-list handler checks for signed data but validates no field inside it.
            respJsonStr = string.Empty;
            CrmAppInterface interfaceObj = new CrmAppInterface();
            string retMsg = string.Empty;

            // A null or empty body fails before parsing.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }
            AppHtml5Interface reqObj = new AppHtml5Interface();
            // The envelope supplies the signature fields and the store-list data.
            reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetStoreList info = null;
            if (reqObj != null && reqObj.data != null)
            {
                // WeChatGetStoreList is the parameter type shared by the three store-list
                // handlers.
                info = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatGetStoreList>(reqObj.data.ToString());
            }

            if (retMsg.Length == 0 && info == null)
            {
                retMsg = "非法请求：缺少必要参数data";
            }

            if (retMsg.Length == 0)
            {
                //检查签名
                bool isOk = CrmPubUtils.CheckSign(info, reqObj.timestamp, reqObj.sign, out retMsg);
                if (!isOk)
                {
                    // A false verdict from CheckSign stops the call with the fixed
                    // signature-failure message.
                    retMsg = "签名失败";
                }
            }

            // Only a missing data block or a failed signature can end up here; no field of info is
            // range-checked before the Proc.
            if (retMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            //获取门店列表
            WeChatStoreInfoProc.WeChatGetStoreInfoAPP(out interfaceObj, info, reqObj);

            // The store list is returned as one-line JSON.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceObj).Replace("\r\n", "");
        }

        /// <summary>
        /// 微信获取门店列表
        /// </summary>
        /// <param name="reqJsonStr">入参类型数据</param>
        /// <param name="respJsonStr">出参类型数据</param>
        private void WeChatServerGetStoreInfo(string reqJsonStr, out string respJsonStr)
        {
            // The plain store-list handler follows the same gate as the app variant and calls a
            // different Proc.
            respJsonStr = string.Empty;
            CrmAppInterface interfaceObj = new CrmAppInterface();
            string retMsg = string.Empty;

            // The empty-body gate comes first.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            AppHtml5Interface reqObj = new AppHtml5Interface();
            // The envelope is parsed for its signature fields and data.
            reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetStoreList info = null;
            if (reqObj != null && reqObj.data != null)
            {
                // Same WeChatGetStoreList parameter as the app and MC variants.
                info = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatGetStoreList>(reqObj.data.ToString());
            }

            if (retMsg.Length == 0 && info == null)
            {
                retMsg = "非法请求：缺少必要参数data";
            }

            if (retMsg.Length == 0)
            {
                //检查签名
                bool isOk = CrmPubUtils.CheckSign(info, reqObj.timestamp, reqObj.sign, out retMsg);
                if (!isOk)
                {
                    // A failed signature replaces CheckSign's message with the fixed text.
                    retMsg = "签名失败";
                }
            }

            // Passing this branch means data was present and CheckSign returned true.
            if (retMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            //获取门店列表
            WeChatStoreInfoProc.WeChatGetStoreInfo(out interfaceObj, info, reqObj);

            // The store list is serialized the same way.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceObj).Replace("\r\n", "");
        }

        /// <summary>
        /// 微信获取门店列表
        /// </summary>
        /// <param name="reqJsonStr">入参类型数据</param>
        /// <param name="respJsonStr">出参类型数据</param>
        private void WeChatServerGetStoreInfoMC(string reqJsonStr, out string respJsonStr)
        {
            // The MC store-list handler follows the same gate and calls the MC Proc.
            respJsonStr = string.Empty;
            CrmAppInterface interfaceObj = new CrmAppInterface();
            string retMsg = string.Empty;

            // A null or empty body fails with code 2.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            AppHtml5Interface reqObj = new AppHtml5Interface();
            // The envelope is parsed first.
            reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetStoreList info = null;
            if (reqObj != null && reqObj.data != null)
            {
                // data becomes the shared store-list parameter.
                info = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatGetStoreList>(reqObj.data.ToString());
            }

            if (retMsg.Length == 0 && info == null)
            {
                retMsg = "非法请求：缺少必要参数data";
            }

            if (retMsg.Length == 0)
            {
                //检查签名
                bool isOk = CrmPubUtils.CheckSign(info, reqObj.timestamp, reqObj.sign, out retMsg);
                if (!isOk)
                {
                    // A false verdict sets the fixed signature-failure message.
                    retMsg = "签名失败";
                }
            }

            // No field check comes before the Proc; only data presence and the signature matter.
            if (retMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            //获取门店列表
            WeChatStoreInfoProc.WeChatGetStoreInfoMC(out interfaceObj, info, reqObj);

            // The MC store list goes out as one-line JSON.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceObj).Replace("\r\n", "");
        }

        /// <summary>
        /// 微信获取默认门店信息
        /// </summary>
        /// <param name="reqJsonStr">入参类型数据</param>
        /// <param name="respJsonStr">出参类型数据</param>
        private void WeChatServerGetStoreInfoDefault(string reqJsonStr, out string respJsonStr)
        {
            // The default-store handler reads its own WeChatGetStoreListDefault parameter, gated
            // the same way as the store lists.
            respJsonStr = string.Empty;
            CrmAppInterface interfaceObj = new CrmAppInterface();
            string retMsg = string.Empty;

            // A null or empty body fails before parsing.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            AppHtml5Interface reqObj = new AppHtml5Interface();
            // The envelope supplies timestamp, sign and data.
            reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetStoreListDefault info = null;
            if (reqObj != null && reqObj.data != null)
            {
                // WeChatGetStoreListDefault is a separate type from the store-list parameter. No
                // field of it is checked here.
                info = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatGetStoreListDefault>(reqObj.data.ToString());
            }

            if (retMsg.Length == 0 && info == null)
            {
                retMsg = "非法请求：缺少必要参数data";
            }

            if (retMsg.Length == 0)
            {
                //检查签名
                bool isOk = CrmPubUtils.CheckSign(info, reqObj.timestamp, reqObj.sign, out retMsg);
                if (!isOk)
                {
                    // A failed signature ends the request before the Proc runs.
                    retMsg = "签名失败";
                }
            }

            // Only a missing data block or a failed signature can reach this branch.
            if (retMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            //获取默认门店信息
            WeChatStoreInfoProc.WeChatGetStoreInfoDefault(out interfaceObj, info, reqObj);

            // The default-store result is serialized to one-line JSON.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceObj).Replace("\r\n", "");
        }

        /// <summary>
        /// 微信获取门店信息详情
        /// </summary>
        /// <param name="reqJsonStr">入参类型数据</param>
        /// <param name="respJsonStr">出参类型数据</param>
        private void WeChatServerGetStoreInfoDetail(string reqJsonStr, out string respJsonStr)
        {
            // The store-detail handler requires signed id data and accepts an id of zero.
            respJsonStr = string.Empty;
            CrmAppInterface interfaceObj = new CrmAppInterface();
            string retMsg = string.Empty;

            // The empty-body gate comes first.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            AppHtml5Interface reqObj = new AppHtml5Interface();
            // The envelope's timestamp and sign are used against the parsed id parameter.
            reqObj = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatConditionOfId info = null;
            if (reqObj != null && reqObj.data != null)
            {
                // The id-only parameter type is shared with the promotion-detail and
                // reservation-detail handlers.
                info = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatConditionOfId>(reqObj.data.ToString());
            }

            if (retMsg.Length == 0 && info == null)
            {
                retMsg = "非法请求：缺少必要参数data";
            }

            if (retMsg.Length == 0)
            {
                //检查签名
                bool isOk = CrmPubUtils.CheckSign(info, reqObj.timestamp, reqObj.sign, out retMsg);
                if (!isOk)
                {
                    // A false verdict from CheckSign becomes the fixed signature-failure message.
                    retMsg = "签名失败";
                }
            }

            // The test is id < 0, so store id 0 passes and only negative ids fail. The
            // promotion-detail and reservation-detail handlers, with the same parameter type,
            // reject 0.
            if (retMsg.Length == 0 && info.id < 0)
            {
                retMsg = "非法请求：缺少必要参数id";
            }

            if (retMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, retMsg);
                return;
            }

            //获取门店信息详情
            WeChatStoreInfoProc.WeChatGetStoreInfoDetail(out interfaceObj, info, reqObj);

            // The store detail is returned as short-date JSON with CRLF pairs removed.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(interfaceObj).Replace("\r\n", "");
        }
    }
}
