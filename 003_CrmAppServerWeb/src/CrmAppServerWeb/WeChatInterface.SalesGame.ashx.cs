/*
 * Handles the WeChat sales-game, VIP points confirmation and gift-card requests. Each private
 * method takes a raw JSON request string and returns a JSON response string through its out
 * parameter. Most methods run the same pipeline: reject an empty string, parse the
 * AppHtml5Interface envelope, parse its data member into a method-specific parameter type, check
 * the signature with CrmPubUtils.CheckSign using the envelope's timestamp and sign, and then check
 * fields in a fixed order. The first failure becomes a SpellFailJson response with the Required
 * code. Otherwise the work goes to a processing class, which fills a CrmAppInterface that is
 * serialized into one line. Two methods skip the data and signature steps and pass only the
 * envelope.
 */
using System;
using System.Linq;
using System.Web;
using BravaLia.Crm.AppServer;
using Newtonsoft.Json;
using BFLogFactory;

namespace CrmAppServerWeb
{
    public partial class WeChatInterface : IHttpHandler
    {

        #region 获取礼品盒

        #region 提交流水获取抽奖位数
        /// <summary>
        /// 获取礼品盒事务信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetSellGameBillInfo(string reqJsonStr, out string respJsonStr)
        {
            // The out parameter gets a value up front; each return path below then replaces it
            // with either a failure JSON or the serialized result.
            respJsonStr = string.Empty;
            // The out argument of the processing call at the end assigns crmAppInterface, so this
            // instance is replaced before it is serialized.
            CrmAppInterface crmAppInterface = new CrmAppInterface();

            // errMsg doubles as the failure flag. Each later check runs only while it is empty, so
            // only the first problem found is reported. For example, a bad signature together with
            // billId -1 yields the signature message, because CheckSign runs before the billId
            // rule.
            string errMsg = string.Empty;

            // A null or zero-length body is rejected before any parsing, so JsonConvert never
            // receives it. This path returns at once instead of going through the shared errMsg
            // check below.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            AppHtml5Interface requestBody = new AppHtml5Interface();
            // The envelope carries the method-specific payload in data, along with timestamp and
            // sign. data is turned back into text with ToString and parsed a second time into the
            // specific parameter type.
            requestBody = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            GetSellGameBillInfoParam urlParam = null;
            // If the envelope or its data member is absent, urlParam stays null. The next check
            // turns that into the missing-data message. Because later steps run only while errMsg
            // is empty, CheckSign and the field checks never touch a null urlParam or requestBody.
            if (requestBody != null && requestBody.data != null)
            {
                urlParam = JsonConvert.DeserializeObject<GetSellGameBillInfoParam>(requestBody.data.ToString());
            }
            if (errMsg.Length == 0 && urlParam == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                // CheckSign receives the parsed payload with the envelope's timestamp and sign.
                // Here only its errMsg output is consulted: a non-empty message written by
                // CheckSign is what stops the request.
                CrmPubUtils.CheckSign(urlParam, requestBody.timestamp, requestBody.sign, out errMsg);
            }
            // Only negative values are rejected: billId 0 passes and -1 fails. Several other
            // handlers in this class use the stricter rule that billId must be greater than zero.
            if (errMsg.Length == 0 && urlParam.billId < 0)
            {
                errMsg = "非法请求：缺少必要参数 记录编号";
            }
           
            // Every validation failure set above ends here and is reported with the same Required
            // code, whichever check produced the message.
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }
           
            // This call passes requestBody before urlParam, the reverse of most other processing
            // calls in this class. The order must follow WeChatGetSellGameBillInfo's own parameter
            // list.
            WeChatSellGameProc.WeChatGetSellGameBillInfo(out crmAppInterface, requestBody, urlParam);
            // Replace removes every CRLF pair so the response is a single line. For example,
            // "{\r\n \"a\":1\r\n}" becomes "{ \"a\":1}". A lone "\n" is left in place.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
        }
        #endregion





        /// <summary>
        /// 提交消费抽奖
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitSellGameNum(string reqJsonStr, out string respJsonStr)
        {
            // Submitting a game entry uses the same envelope and signature handling as the
            // bill-info request, but it checks four fields of the payload instead of one.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();

            string errMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            AppHtml5Interface requestBody = new AppHtml5Interface();
            requestBody = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSetSaleGameNumSub urlParam = null;
            if (requestBody != null && requestBody.data != null)
            {
                // The payload is parsed as WeChatSetSaleGameNumSub, which carries the bill, rule
                // and list of sales taking part.
                urlParam = JsonConvert.DeserializeObject<WeChatSetSaleGameNumSub>(requestBody.data.ToString());
            }
            if (errMsg.Length == 0 && urlParam == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                // The signature is checked before any field rule. A request with both a bad
                // signature and missing fields gets the signature message, not a field message.
                CrmPubUtils.CheckSign(urlParam, requestBody.timestamp, requestBody.sign, out errMsg);
            }
            // As in the bill-info request, billId 0 is accepted and only negatives fail.
            if (errMsg.Length == 0 && urlParam.billId < 0)
            {
                errMsg = "非法请求：缺少必要参数 记录编号";
            }
            // ruleId must be strictly positive, so 0 is rejected. ruleType, by contrast, accepts
            // 0: a payload with ruleId 1 and ruleType 0 passes both checks, while ruleId 0 fails
            // here.
            if (errMsg.Length == 0 && urlParam.ruleId <= 0)
            {
                errMsg = "非法请求：缺少必要参数 规则ID";
            }
            if (errMsg.Length == 0 && urlParam.ruleType < 0)
            {
                errMsg = "非法请求：缺少必要参数 参与消费类型";
            }
            // A null list and an empty list are both rejected with the same message. Only the item
            // count is checked here, not the content of each entry.
            if (errMsg.Length == 0 && (urlParam.saleItem == null || urlParam.saleItem.Count <= 0))
            {
                errMsg = "非法请求：缺少必要参数 参与消费列表";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }
           
            // This call takes urlParam before requestBody, unlike the bill-info call above.
            WeChatSellGameProc.WeChatSubmitSellGame(out crmAppInterface, urlParam, requestBody);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
        }

        #region 公用
        /// <summary>
        /// 获取门店抽奖次数
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetSaleGameValidCounts(string reqJsonStr, out string respJsonStr)
        {
            // This handler asks for the number of valid game chances for a store. Its only field
            // rule is on storeId.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();

            string errMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            AppHtml5Interface requestBody = new AppHtml5Interface();
            requestBody = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSellGameStore urlParam = null;
            if (requestBody != null && requestBody.data != null)
            {
                // The payload type is WeChatSellGameStore. It must be present and correctly signed
                // before the storeId rule below is evaluated.
                urlParam = JsonConvert.DeserializeObject<WeChatSellGameStore>(requestBody.data.ToString());
            }
            if (errMsg.Length == 0 && urlParam == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                CrmPubUtils.CheckSign(urlParam, requestBody.timestamp, requestBody.sign, out errMsg);
            }
            // storeId 0 passes and only negative values fail, so whatever 0 means is left to the
            // processing method.
            if (errMsg.Length == 0 && urlParam.storeId<0)
            {
                errMsg = "非法请求：缺少必要参数门店";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            // Like the bill-info call, this one passes requestBody before urlParam.
            WeChatSellGameProc.WeChatGetSaleGameValidCounts(out crmAppInterface, requestBody, urlParam);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
        }

        /// <summary>
        /// 提交断单已经操作门店(后台维护)
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitMySaleGame(string reqJsonStr, out string respJsonStr)
        {
            // This handler records the submitted game entry for a store. It rejects a zero bill
            // number, unlike the bill-info and submit handlers above.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();

            string errMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            AppHtml5Interface requestBody = new AppHtml5Interface();
            requestBody = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSubmitSaleGameInfo urlParam = null;
            if (requestBody != null && requestBody.data != null)
            {
                // The payload is parsed as WeChatSubmitSaleGameInfo, which is distinct from the
                // submit payload used by WeChatServerSubmitSellGameNum.
                urlParam = JsonConvert.DeserializeObject<WeChatSubmitSaleGameInfo>(requestBody.data.ToString());
            }
            if (errMsg.Length == 0 && urlParam == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                CrmPubUtils.CheckSign(urlParam, requestBody.timestamp, requestBody.sign, out errMsg);
            }
            // billId must be greater than zero here: 0 and -1 both fail, whereas the bill-info
            // request accepts 0.
            if (errMsg.Length == 0 && urlParam.billId <= 0)
            {
                errMsg = "非法请求：缺少必要参数 抽奖编号";
            }
            
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            // The processing call receives urlParam first and then the envelope.
            WeChatSellGameProc.WeChatSubmitMySaleGame(out crmAppInterface, urlParam, requestBody);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取活动排行榜
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetSaleGameHonorList(string reqJsonStr, out string respJsonStr)
        {
            // The ranking request checks two numeric fields, and both accept zero.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();

            string errMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            AppHtml5Interface requestBody = new AppHtml5Interface();
            requestBody = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetHonorListCon urlParam = null;
            if (requestBody != null && requestBody.data != null)
            {
                // The payload is parsed as WeChatGetHonorListCon, which supplies the activity bill
                // and the number of rows to return.
                urlParam = JsonConvert.DeserializeObject<WeChatGetHonorListCon>(requestBody.data.ToString());
            }

            if (errMsg.Length == 0 && urlParam == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                CrmPubUtils.CheckSign(urlParam, requestBody.timestamp, requestBody.sign, out errMsg);
            }
            // billId 0 passes; only negatives are rejected.
            if (errMsg.Length == 0 && urlParam.billId < 0)
            {
                errMsg = "非法请求：缺少必要参数 活动单号";
            }
            // count must not be negative, but 0 passes. What a count of 0 returns is decided by
            // WeChatGetHonorList, not here.
            if (errMsg.Length == 0 && urlParam.count < 0)
            {
                errMsg = "非法请求：缺少必要参数 条数";
            }

            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }
           
            // Validated fields reach the processing method unchanged; no defaults are applied in
            // this handler.
            WeChatSellGameProc.WeChatGetHonorList(out crmAppInterface, urlParam, requestBody);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取消费明细
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetSaleGameSaleDetail(string reqJsonStr, out string respJsonStr)
        {
            // The sale-detail request has the most numeric rules of the sales-game handlers. It
            // identifies one receipt by bill, receipt number, amount and cashier.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();

            string errMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            AppHtml5Interface requestBody = new AppHtml5Interface();
            requestBody = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetSaleDetailCon urlParam = null;
            if (requestBody != null && requestBody.data != null)
            {
                // The payload is parsed as WeChatGetSaleDetailCon. Each of its four fields is
                // checked below in a fixed order, and the first failure wins.
                urlParam = JsonConvert.DeserializeObject<WeChatGetSaleDetailCon>(requestBody.data.ToString());
            }

            if (errMsg.Length == 0 && urlParam == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                CrmPubUtils.CheckSign(urlParam, requestBody.timestamp, requestBody.sign, out errMsg);
            }
            // billId 0 is allowed here, while saleBillId and saleMoney below must be strictly
            // positive.
            if (errMsg.Length == 0 && urlParam.billId < 0)
            {
                errMsg = "非法请求：缺少必要参数 记录编号";
            }
            if (errMsg.Length == 0 && urlParam.saleBillId <= 0)
            {
                errMsg = "非法请求：缺少必要参数 小票号";
            }
            // A zero or negative amount is rejected. For example, saleMoney 0 with every other
            // field valid yields the amount message.
            if (errMsg.Length == 0 && urlParam.saleMoney <= 0)
            {
                errMsg = "非法请求：缺少必要参数 交易金额";
            }
            // cashier must be a non-empty string. Only its length is tested, so a value made only
            // of spaces passes.
            if (errMsg.Length == 0 && (urlParam.cashier == null || urlParam.cashier.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数 款台号";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }
           
            // The processing method receives the validated payload and the envelope.
            WeChatSellGameProc.WeChatGetSaleDetail(out crmAppInterface, urlParam, requestBody);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
        }
        /// <summary>
        /// 获取活动中奖信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetMySaleGamePrizeList(string reqJsonStr, out string respJsonStr)
        {
            // The prize list for the current member is requested from the envelope alone.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();

            string errMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            AppHtml5Interface requestBody = new AppHtml5Interface();
            // No data payload is parsed and CheckSign is not called here. Any non-empty request
            // string that parses is handed on as an envelope.
            requestBody = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }
           
            // Only the envelope is passed, so the processing method must draw everything it needs
            // from requestBody itself.
            WeChatSellGameProc.WeChatGetMySaleGamePrizeList(out crmAppInterface, requestBody);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
        }
        /// <summary>
        /// 获取其他人中奖奖品展示信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetSaleGamePrizeShowList(string reqJsonStr, out string respJsonStr)
        {
            // Showing other members' prizes needs only a positive game bill number, after the
            // signature check.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();

            string errMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            AppHtml5Interface requestBody = new AppHtml5Interface();
            requestBody = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSaleGamePrizeShowParam urlParam = null;
            if (requestBody != null && requestBody.data != null)
            {
                // The payload is parsed as WeChatSaleGamePrizeShowParam.
                urlParam = JsonConvert.DeserializeObject<WeChatSaleGamePrizeShowParam>(requestBody.data.ToString());
            }
            if (errMsg.Length == 0 && urlParam == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                CrmPubUtils.CheckSign(urlParam, requestBody.timestamp, requestBody.sign, out errMsg);
            }
            // billId must be above zero: 0 fails with the bill-number message.
            if (errMsg.Length == 0 && urlParam.billId <= 0)
            {
                errMsg = "非法请求：缺少必要参数 抽奖编号";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }
           
            // The payload is passed before the envelope, as in most processing calls here.
            WeChatSellGameProc.WeChatGetSaleGamePrizeShowList(out crmAppInterface, urlParam, requestBody);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
        }
        /// <summary>
        ///  获取单据抽奖流水详细信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetMySaleGamePrizeDetail(string reqJsonStr, out string respJsonStr)
        {
            // A single prize record is identified by a bill number together with a sequence number
            // within that bill.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();

            string errMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            AppHtml5Interface requestBody = new AppHtml5Interface();
            requestBody = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetMyPrizeDetailCon urlParam = null;
            if (requestBody != null && requestBody.data != null)
            {
                // The payload is parsed as WeChatGetMyPrizeDetailCon.
                urlParam = JsonConvert.DeserializeObject<WeChatGetMyPrizeDetailCon>(requestBody.data.ToString());
            }

            if (errMsg.Length == 0 && urlParam == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                CrmPubUtils.CheckSign(urlParam, requestBody.timestamp, requestBody.sign, out errMsg);
            }
            // Both identifiers must be positive, and the bill is checked first. billId 0 with
            // seqId 0 reports the bill message; billId 5 with seqId 0 reports the sequence
            // message.
            if (errMsg.Length == 0 && urlParam.billId <= 0)
            {
                errMsg = "非法请求：缺少必要参数 单据号";
            }
            if (errMsg.Length == 0 && urlParam.seqId <= 0)
            {
                errMsg = "非法请求：缺少必要参数 抽奖流水号";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }
          
            // The validated payload is passed with the envelope to WeChatGetMySaleGamePrizeDetail.
            WeChatSellGameProc.WeChatGetMySaleGamePrizeDetail(out crmAppInterface, urlParam, requestBody);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
        }
        /// <summary>
        /// 获取游戏的抽奖记录
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetGameRecordList(string reqJsonStr, out string respJsonStr)
        {
            // This handler reads game records through a different processing class than the other
            // sales-game handlers.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();

            string errMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            AppHtml5Interface requestBody = new AppHtml5Interface();
            requestBody = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatConditionOfId urlParam = null;
            if (requestBody != null && requestBody.data != null)
            {
                // The payload is parsed as WeChatConditionOfId. No field of it is checked beyond
                // presence and the signature.
                urlParam = JsonConvert.DeserializeObject<WeChatConditionOfId>(requestBody.data.ToString());
            }

            if (errMsg.Length == 0 && urlParam == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                CrmPubUtils.CheckSign(urlParam, requestBody.timestamp, requestBody.sign, out errMsg);
            }
            // Only a missing payload or a signature message can stop this request, because there
            // are no field rules.
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            // WeChatGameProc.WeChatGetMemGameRecod is called with requestBody before urlParam, so
            // it does not follow the argument order of the WeChatSellGameProc calls.
            WeChatGameProc.WeChatGetMemGameRecod(out crmAppInterface, requestBody, urlParam);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
        }
        /// <summary>
        /// 获取某品牌的门店
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetSaleGameStores(string reqJsonStr, out string respJsonStr)
        {
            // The store list request, like the game-record request, needs only a present and
            // correctly signed payload.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();

            string errMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            AppHtml5Interface requestBody = new AppHtml5Interface();
            requestBody = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetStoreList urlParam = null;
            if (requestBody != null && requestBody.data != null)
            {
                // The payload is parsed as WeChatGetStoreList; its fields are not checked in this
                // handler.
                urlParam = JsonConvert.DeserializeObject<WeChatGetStoreList>(requestBody.data.ToString());
            }
            if (errMsg.Length == 0 && urlParam == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                CrmPubUtils.CheckSign(urlParam, requestBody.timestamp, requestBody.sign, out errMsg);
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            // The payload is passed before the envelope, as in most calls of this class.
            WeChatSellGameProc.WeChatGetSaleGameStores(out crmAppInterface, urlParam, requestBody);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
        }
        /// <summary>
        /// 提交奖品所属人信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitPrizeOwner(string reqJsonStr, out string respJsonStr)
        {
            // This handler checks the most fields in the class: a prize bill, an inner check
            // string, and three required owner details. It also URL-decodes one field before
            // handing it on.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();

            string errMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            AppHtml5Interface requestBody = new AppHtml5Interface();
            requestBody = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSubmitPrizeOwnerInfo urlParam = null;
            if (requestBody != null && requestBody.data != null)
            {
                // The payload is parsed as WeChatSubmitPrizeOwnerInfo.
                urlParam = JsonConvert.DeserializeObject<WeChatSubmitPrizeOwnerInfo>(requestBody.data.ToString());
            }
            if (errMsg.Length == 0 && urlParam == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                CrmPubUtils.CheckSign(urlParam, requestBody.timestamp, requestBody.sign, out errMsg);
            }
            // prizeBillId must be greater than zero; 0 is rejected.
            if (errMsg.Length == 0 && urlParam.prizeBillId <= 0)
            {
                errMsg = "非法请求：缺少必要参数 奖品单号";
            }
            // signStr is a field of the payload, separate from the envelope's sign checked above.
            // Here it only has to be non-empty; its content is not compared in this handler.
            if (errMsg.Length == 0 && string.IsNullOrEmpty(urlParam.signStr))
            {
                errMsg = "非法请求：缺少验证参数";
            }
            // The owner fields are checked in a fixed order: name, then mobile, then ID card. Only
            // emptiness is tested, not format, so the first empty one decides the message.
            if (errMsg.Length == 0 && string.IsNullOrEmpty(urlParam.name))
            {
                errMsg = "非法请求：缺少必要参数 中奖人姓名";
            }
            if (errMsg.Length == 0 && string.IsNullOrEmpty(urlParam.mphone))
            {
                errMsg = "非法请求：缺少必要参数 中奖人手机";
            }
            if (errMsg.Length == 0 && string.IsNullOrEmpty(urlParam.idCard))
            {
                errMsg = "非法请求：缺少必要参数 中奖人身份证号";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }
            // The name is URL-decoded only after every check, so CheckSign and the emptiness test
            // both saw the encoded form. For example, "a%20b" or "a+b" becomes "a b". mphone and
            // idCard are passed on as received.
            urlParam.name = System.Web.HttpUtility.UrlDecode(urlParam.name);
            WeChatSellGameProc.WeChatSubmitPrizeOwner(out crmAppInterface, urlParam, requestBody);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
        }
        #endregion

        #endregion
        #region Vip验签

        /// <summary>
        /// Vip验签
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerVipConfirmJifen(string reqJsonStr, out string respJsonStr)
        {
            // The points confirmation request needs a signed payload with a positive record
            // number, and it goes to its own processing class.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();

            string errMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            AppHtml5Interface requestBody = new AppHtml5Interface();
            requestBody = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatConfirmJifen urlParam = null;
            if (requestBody != null && requestBody.data != null)
            {
                // The payload is parsed as WeChatConfirmJifen.
                urlParam = JsonConvert.DeserializeObject<WeChatConfirmJifen>(requestBody.data.ToString());
            }
            if (errMsg.Length == 0 && urlParam == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                CrmPubUtils.CheckSign(urlParam, requestBody.timestamp, requestBody.sign, out errMsg);
            }
            // jlbh must be greater than zero; 0 and negatives are rejected with the record-number
            // message.
            if (errMsg.Length == 0 && urlParam.jlbh <= 0)
            {
                errMsg = "非法请求：缺少必要参数  单号";
            }

            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            // The work is handed to WeChatVipCalcRSaleBillCent rather than a sales-game processor,
            // with the payload before the envelope.
            WeChatVipCalcRSaleBillCent.WeChatVipConfirmJifen(out crmAppInterface, urlParam, requestBody);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
        }

        #endregion

        #region 发送验证码

        /// <summary>
        /// 购礼卡发送验证码
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitGiftCardSendVerifyCode(string reqJsonStr, out string respJsonStr)
        {
            // Sending a verification code for a gift-card purchase requires a signed payload that
            // contains a mobile number.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();

            string errMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            AppHtml5Interface requestBody = new AppHtml5Interface();
            requestBody = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSendVerifyCode urlParam = null;
            if (requestBody != null && requestBody.data != null)
            {
                // The payload is parsed as WeChatSendVerifyCode. The verification handler below
                // uses the same type.
                urlParam = JsonConvert.DeserializeObject<WeChatSendVerifyCode>(requestBody.data.ToString());
            }

            if (errMsg.Length == 0 && urlParam == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                // Here the boolean result of CheckSign is also used. A false result replaces
                // whatever errMsg it wrote with the fixed signature-failure message, so a false
                // return stops the request even if errMsg was left empty.
                bool check = CrmPubUtils.CheckSign(urlParam, requestBody.timestamp, requestBody.sign, out errMsg);
                if (!check)
                {
                    errMsg = "签名失败";
                }
            }
            // Only emptiness of mobile is tested. Its format and length are left to the processing
            // method.
            if (errMsg.Length == 0 && string.IsNullOrEmpty(urlParam.mobile))
            {
                errMsg = "非法请求：缺少必要参数 手机号";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            // WeChatBuyGiftCardProc receives the payload and the envelope.
            WeChatBuyGiftCardProc.WeChatSubmitGiftCardSendVerifyCode(out crmAppInterface, urlParam, requestBody);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
        }

        #endregion

        #region 购礼卡验证码
        /// <summary>
        /// 验证码
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitGiftCardSendVerifyCodePass(string reqJsonStr, out string respJsonStr)
        {
            // Its validation matches the send-code handler line for line. The two differ only in
            // which WeChatBuyGiftCardProc method receives the request.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();

            string errMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            AppHtml5Interface requestBody = new AppHtml5Interface();
            requestBody = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSendVerifyCode urlParam = null;
            if (requestBody != null && requestBody.data != null)
            {
                // The payload type is the same WeChatSendVerifyCode used to send the code, so any
                // field added for verification must exist on that type.
                urlParam = JsonConvert.DeserializeObject<WeChatSendVerifyCode>(requestBody.data.ToString());
            }

            if (errMsg.Length == 0 && urlParam == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                // As in the send-code handler, a false return from CheckSign forces the generic
                // signature-failure message.
                bool check = CrmPubUtils.CheckSign(urlParam, requestBody.timestamp, requestBody.sign, out errMsg);
                if (!check)
                {
                    errMsg = "签名失败";
                }
            }
            if (errMsg.Length == 0 && string.IsNullOrEmpty(urlParam.mobile))
            {
                errMsg = "非法请求：缺少必要参数 手机号";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            // This is the only point where the verify handler differs from the send-code handler.
            WeChatBuyGiftCardProc.WeChatSubmitGiftCardSendVerifyCodePass(out crmAppInterface, urlParam, requestBody);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
        }
        #endregion

        #region 新增特权卡图片
        /// <summary>
        /// 获取图片
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetImgList(string reqJsonStr, out string respJsonStr)
        {
            // The image list request is read from the envelope alone.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();

            string errMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            AppHtml5Interface requestBody = new AppHtml5Interface();
            // No data payload is parsed and no signature is checked. A non-empty request string
            // that parses goes straight to the processing call.
            requestBody = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            // Only the envelope is passed, so WeChatGetImgList reads its inputs from requestBody.
            WeChatBuyGiftCardProc.WeChatGetImgList(out crmAppInterface,  requestBody);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
        }
        #endregion


        /// <summary>
        /// 卡列表查询
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetGiftCardAccount(string reqJsonStr, out string respJsonStr)
        {
            // The card list request requires a signed payload and a lower bound on the account
            // type.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppInterface = new CrmAppInterface();

            string errMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }

            AppHtml5Interface requestBody = new AppHtml5Interface();
            requestBody = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetGiftCard urlParam = null;
            if (requestBody != null && requestBody.data != null)
            {
                // The payload is parsed as WeChatGetGiftCard.
                urlParam = JsonConvert.DeserializeObject<WeChatGetGiftCard>(requestBody.data.ToString());
            }
            if (errMsg.Length == 0 && urlParam == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                // A false return from CheckSign overrides errMsg with the signature-failure
                // message, as in the verification-code handlers.
                bool check = CrmPubUtils.CheckSign(urlParam, requestBody.timestamp, requestBody.sign, out errMsg);
                if (!check)
                {
                    errMsg = "签名失败";
                }
            }
            // Only values below -1 fail: -1, 0 and positive values all pass, while -2 is rejected.
            // So -1 is a permitted account type alongside the non-negative ones.
            if (errMsg.Length == 0 && urlParam.vaildType < -1)
            {
                errMsg = "非法请求：缺少必要参数账户类型vaildType";
            }

            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)EnumCrmBackInfoType.Required, errMsg);
                return;
            }
            // The request is handed to WeChatGetGiftCardOrderByType with the payload first and the
            // envelope second.
            WeChatBuyGiftCardProc.WeChatGetGiftCardOrderByType(out crmAppInterface, urlParam, requestBody);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppInterface).Replace("\r\n", "");
        }


    }         
}
