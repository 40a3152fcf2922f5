/*
 * Each private method here serves one request type: it takes the raw request text and writes the
 * reply JSON to respJsonStr. Most parse an AppHtml5Interface envelope, parse the envelope's data
 * member again into a request-specific parameter class, and validate it with a chain of checks
 * that each run only while the local msg is empty. The first failing rule produces the reply
 * through SpellFailJson(2, msg), and nothing after it runs. Requests that pass go to a static
 * method of WeChatSellGameProc, WeChatBuyGiftCardProc, WeChatGameProc or
 * WeChatVipCalcRSaleBillCent, which hands back a CrmAppInterface through an out parameter. That
 * result is serialized and has its CRLF pairs removed. The methods touch no fields of the class
 * and keep all their state in locals.
 */
using System;
using System.Linq;
using System.Web;
using Newtonsoft.Json;

namespace BravaLia.Crm.AppServer.Web
{
    public partial class WXHandler : IHttpHandler
    {
        /// <summary>
        /// Looks up the sales-game rule. The only requirement is a non-empty body, and data is
        /// optional: when the envelope or its data is absent, parainfo stays null and is handed to
        /// WeChatGetSellGameRule as null, with none of its fields checked here.
        /// </summary>
        private void WeChatServerGetSellGameBillRule(string reqJsonStr, out string respJsonStr)//获取消费规则
        {
            // An out parameter must be assigned on every path before the method returns, so it
            // starts empty ahead of any early exit.
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息

            // Only a null or zero-length body counts as missing here. Any other text, even a
            // non-JSON one, goes on to the deserializer.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            // The envelope is parsed first. A malformed body makes JsonConvert throw out of this
            // method instead of producing a code-2 reply, so the caller sees an exception rather
            // than a failure JSON.
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSellGameStore parainfo = null;
            if (webPara != null)
            {
                if (webPara.data != null)
                {
                    // data is turned back into text with ToString and parsed a second time into
                    // the typed parameter class. Fields missing from data keep whatever value the
                    // class gives them on construction, which is what the range checks in the
                    // other handlers then see.
                    parainfo = JsonConvert.DeserializeObject<WeChatSellGameStore>(webPara.data.ToString());
                }
            }

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }
            // The processing call fills rtnData through its out parameter. Both the envelope and
            // the payload are passed, so the callee can read envelope fields as well as the typed
            // data.
            WeChatSellGameProc.WeChatGetSellGameRule(out rtnData, webPara, parainfo);

            // rtnData is serialized by the platform helper and every CRLF pair is removed, giving
            // single-line text. A lone \n without a preceding \r is left in place.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");

        }

        /// <summary>
        /// Looks up a sales-game rule by receipt. Unlike the plain rule lookup, it refuses to
        /// proceed without a non-empty rpt in data.
        /// </summary>
        private void WeChatServerGetSellGameBillRuleById(string reqJsonStr, out string respJsonStr)//获取消费规则
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            GetSellGameBillRuleByIdParam parainfo = null;
            if (webPara != null)
            {
                if (webPara.data != null)
                {
                    parainfo = JsonConvert.DeserializeObject<GetSellGameBillRuleByIdParam>(webPara.data.ToString());
                }
            }

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }
            if (msg.Length == 0)
            {
                // parainfo is null whenever the envelope or its data was missing, so that case and
                // a null or empty rpt both get the same receipt-missing message. The short-circuit
                // keeps rpt from being read through a null parainfo.
                if (parainfo == null || string.IsNullOrEmpty(parainfo.rpt))
                {
                    msg = "非法请求：缺少必要参数 消费小票信息";
                }
            }
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }
            // The call receives webPara first and parainfo second, the same order as the plain
            // rule lookup.
            WeChatSellGameProc.WeChatGetSellGameRuleById(out rtnData, webPara, parainfo);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
        }

        /// <summary>
        /// Returns draw and coupon information for one record. It requires data, a passing
        /// signature check and a non-negative billId, in that order.
        /// </summary>
        private void WeChatServerGetSellGameBillInfo(string reqJsonStr, out string respJsonStr)//获取小票抽奖、赠券领取信息
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            GetSellGameBillInfoParam parainfo = null;
            if (webPara != null)
            {
                if (webPara.data != null)
                {
                    parainfo = JsonConvert.DeserializeObject<GetSellGameBillInfoParam>(webPara.data.ToString());
                }
            }
            // A non-null parainfo implies webPara was non-null too, so after this check
            // webPara.timestamp and webPara.sign can be read without a separate envelope test.
            if (msg.Length == 0 && parainfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }			
			if (msg.Length == 0)
            {
                // The boolean result is not read here. The request stops only if the check leaves
                // text in msg, and because msg is an out argument, it holds whatever the check
                // assigned from this point on.
                CrmPubUtils.CheckSign(parainfo, webPara.timestamp, webPara.sign, out msg);
            }
            // Only negative values are rejected, so billId 0 goes through. For example, -1 fails
            // with the record-number message, while 0 and 7 reach the processing call.
            if (msg.Length == 0 && parainfo.billId < 0)
            {
                msg = "非法请求：缺少必要参数 记录编号";
            }

            // Every check above runs only while msg is empty, so the first failing rule decides
            // the message. Later rules never read parainfo fields after a failure.
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }
            WeChatSellGameProc.WeChatGetSellGameBillInfo(out rtnData, webPara, parainfo);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
        }

        /// <summary>
        /// Records a member's qualifying purchases against a sales-game rule. The payload is
        /// validated field by field after the signature check, and then passed to
        /// WeChatSubmitSellGame.
        /// </summary>
        private void WeChatServerSubmitSellGameNum(string reqJsonStr, out string respJsonStr)//提交消费情况
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSetSaleGameNumSub parainfo = null;
            if (webPara != null)
            {
                if (webPara.data != null)
                {
                    parainfo = JsonConvert.DeserializeObject<WeChatSetSaleGameNumSub>(webPara.data.ToString());
                }
            }
            if (msg.Length == 0 && parainfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }			
            if (msg.Length == 0)
            {
                CrmPubUtils.CheckSign(parainfo, webPara.timestamp, webPara.sign, out msg);
            }
            // billId and ruleType accept 0, and only negatives fail.
            if (msg.Length == 0 && parainfo.billId < 0)
            {
                msg = "非法请求：缺少必要参数 记录编号";
            }
            // ruleId must be at least 1. The checks run in a fixed order (record number, rule id,
            // rule type, item list), so a request with ruleId 0 and an empty saleItem reports only
            // the rule-id message.
            if (msg.Length == 0 && parainfo.ruleId <= 0)
            {
                msg = "非法请求：缺少必要参数 规则ID";
            }
            if (msg.Length == 0 && parainfo.ruleType < 0)
            {
                msg = "非法请求：缺少必要参数 参与消费类型";
            }
            // saleItem must be a non-null list with at least one entry. The null test comes first
            // in the || so Count is never read on a null list.
            if (msg.Length == 0 && (parainfo.saleItem == null || parainfo.saleItem.Count <= 0))
            {
                msg = "非法请求：缺少必要参数 参与消费列表";
            }

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }

            // Here the payload comes before the envelope in the argument list, the reverse of the
            // rule lookups above.
            WeChatSellGameProc.WeChatSubmitSellGame(out rtnData, parainfo, webPara);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
            return;
        }

        /// <summary>
        /// Returns how many draws the member may still play. Validation is a single rule on the
        /// parsed store data: storeId must not be negative, so storeId 0 is accepted.
        /// </summary>
        private void WeChatServerGetSaleGameValidCounts(string reqJsonStr, out string respJsonStr)//获取会员可玩抽奖次数
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            //验证请求参数不为空
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSellGameStore parainfo = null;
            if (webPara != null)
            {
                if (webPara.data != null)
                {
                    parainfo = JsonConvert.DeserializeObject<WeChatSellGameStore>(webPara.data.ToString());
                }
            }
            // msg is still empty at this point, so the storeId test always runs. Its outcome alone
            // decides whether the request proceeds.
            if (msg.Length == 0 && parainfo.storeId < 0)
            {
                msg = "非法请求：缺少必要参数门店";
            }

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }

            // The envelope is passed first and the store payload second.
            WeChatSellGameProc.WeChatGetSaleGameValidCounts(out rtnData, webPara, parainfo);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
            return;
        }

        /// <summary>
        /// Submits a draw request. It requires data, a passing signature check and a positive
        /// billId before calling WeChatSubmitMySaleGame.
        /// </summary>
        private void WeChatServerSubmitMySaleGame(string reqJsonStr, out string respJsonStr)//提交抽奖请求
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            //验证请求参数不为空
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSubmitSaleGameInfo parainfo = null;
            if (webPara != null)
            {
                if (webPara.data != null)
                {
                    parainfo = JsonConvert.DeserializeObject<WeChatSubmitSaleGameInfo>(webPara.data.ToString());
                }
            }
            if (msg.Length == 0 && parainfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }			
            if (msg.Length == 0)
            {
                CrmPubUtils.CheckSign(parainfo, webPara.timestamp, webPara.sign, out msg);
            }
            // Unlike the record-number checks elsewhere, this one also rejects 0: billId must be 1
            // or more. The message calls it the draw number.
            if (msg.Length == 0 && parainfo.billId <= 0)
            {
                msg = "非法请求：缺少必要参数 抽奖编号";
            }

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }

            WeChatSellGameProc.WeChatSubmitMySaleGame(out rtnData, parainfo, webPara);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
            return;
        }

        /// <summary>
        /// Returns the winners list for a game. It requires data, a passing signature check, and
        /// non-negative billId and count.
        /// </summary>
        private void WeChatServerGetSaleGameHonorList(string reqJsonStr, out string respJsonStr)//获取抽奖喜讯
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            //验证请求参数不为空
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetHonorListCon parainfo = null;
            if (webPara != null)
            {
                if (webPara.data != null)
                {
                    parainfo = JsonConvert.DeserializeObject<WeChatGetHonorListCon>(webPara.data.ToString());
                }
            }
            if (msg.Length == 0 && parainfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }			
            if (msg.Length == 0)
            {
                CrmPubUtils.CheckSign(parainfo, webPara.timestamp, webPara.sign, out msg);
            }
            // billId 0 is allowed; only negatives fail.
            if (msg.Length == 0 && parainfo.billId < 0)
            {
                msg = "非法请求：缺少必要参数 活动单号";
            }
            // count 0 passes this check, so a request for zero entries reaches WeChatGetHonorList.
            // Only a negative count is refused.
            if (msg.Length == 0 && parainfo.count < 0)
            {
                msg = "非法请求：缺少必要参数 条数";
            }

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }

            WeChatSellGameProc.WeChatGetHonorList(out rtnData, parainfo, webPara);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
            return;
        }

        /// <summary>
        /// Returns the consumption detail of one receipt. After the signature check, four fields
        /// are checked in order: billId, saleBillId, saleMoney and cashier.
        /// </summary>
        private void WeChatServerGetSaleGameSaleDetail(string reqJsonStr, out string respJsonStr)//获取小票消费情况
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            //验证请求参数不为空
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetSaleDetailCon parainfo = null;
            if (webPara != null)
            {
                if (webPara.data != null)
                {
                    parainfo = JsonConvert.DeserializeObject<WeChatGetSaleDetailCon>(webPara.data.ToString());
                }
            }
            if (msg.Length == 0 && parainfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }			
            if (msg.Length == 0)
            {
                CrmPubUtils.CheckSign(parainfo, webPara.timestamp, webPara.sign, out msg);
            }
            // billId may be 0 here, but saleBillId on the next check may not.
            if (msg.Length == 0 && parainfo.billId < 0)
            {
                msg = "非法请求：缺少必要参数 记录编号";
            }
            if (msg.Length == 0 && parainfo.saleBillId <= 0)
            {
                msg = "非法请求：缺少必要参数 小票号";
            }
            // The amount must be strictly above zero. A zero or negative saleMoney gets the
            // transaction-amount message even when every other field is valid.
            if (msg.Length == 0 && parainfo.saleMoney <= 0)
            {
                msg = "非法请求：缺少必要参数 交易金额";
            }
            // cashier is only checked for null or zero length. A value made of spaces passes and
            // is forwarded unchanged.
            if (msg.Length == 0 && (parainfo.cashier == null || parainfo.cashier.Length == 0))
            {
                msg = "非法请求：缺少必要参数 款台号";
            }

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }

            WeChatSellGameProc.WeChatGetSaleDetail(out rtnData, parainfo, webPara);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
            return;
        }

        /// <summary>
        /// Returns the member's own prize records. Nothing is parsed from data, so
        /// WeChatGetMySaleGamePrizeList works from the envelope alone once the body is non-empty.
        /// </summary>
        private void WeChatServerGetMySaleGamePrizeList(string reqJsonStr, out string respJsonStr)//获取个人中奖记录
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            //验证请求参数不为空
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }

            WeChatSellGameProc.WeChatGetMySaleGamePrizeList(out rtnData, webPara);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
            return;
        }

        /// <summary>
        /// Returns the prize display list for one draw. It requires data and a billId of 1 or more
        /// before calling WeChatGetSaleGamePrizeShowList.
        /// </summary>
        private void WeChatServerGetSaleGamePrizeShowList(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            //验证请求参数不为空
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSaleGamePrizeShowParam parainfo = null;
            if (webPara != null)
            {
                if (webPara.data != null)
                {
                    parainfo = JsonConvert.DeserializeObject<WeChatSaleGamePrizeShowParam>(webPara.data.ToString());
                }
            }
            if (msg.Length == 0 && parainfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }
            // The parainfo null test just above sets msg first, so this line never reads billId
            // through a null parainfo.
            if (msg.Length == 0 && parainfo.billId <= 0)
            {
                msg = "非法请求：缺少必要参数 抽奖编号";
            }

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }

            WeChatSellGameProc.WeChatGetSaleGamePrizeShowList(out rtnData, parainfo, webPara);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
            return;
        }

        /// <summary>
        /// Returns the detail of one prize won by the member. Both the bill number and the draw
        /// serial number must be positive, after data presence and the signature check.
        /// </summary>
        private void WeChatServerGetMySaleGamePrizeDetail(string reqJsonStr, out string respJsonStr)//个人中奖信息
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            //验证请求参数不为空
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetMyPrizeDetailCon parainfo = null;
            if (webPara != null)
            {
                if (webPara.data != null)
                {
                    parainfo = JsonConvert.DeserializeObject<WeChatGetMyPrizeDetailCon>(webPara.data.ToString());
                }
            }
            if (msg.Length == 0 && parainfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }			
            if (msg.Length == 0)
            {
                CrmPubUtils.CheckSign(parainfo, webPara.timestamp, webPara.sign, out msg);
            }
            if (msg.Length == 0 && parainfo.billId <= 0)
            {
                msg = "非法请求：缺少必要参数 单据号";
            }
            // seqId is checked only after billId passes. A request with both set to 0 therefore
            // reports the bill-number message, not the serial-number one.
            if (msg.Length == 0 && parainfo.seqId <= 0)
            {
                msg = "非法请求：缺少必要参数 抽奖流水号";
            }

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }

            WeChatSellGameProc.WeChatGetMySaleGamePrizeDetail(out rtnData, parainfo, webPara);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
            return;
        }

        /// <summary>
        /// Returns the member's claim records. The rules are data presence and the signature check.
        /// The request goes to WeChatGameProc rather than WeChatSellGameProc, with the envelope
        /// before the payload.
        /// </summary>
        private void WeChatServerGetGameRecordList(string reqJsonStr, out string respJsonStr)//领取记录
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            //验证请求参数不为空
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatConditionOfId parainfo = null;
            if (webPara != null)
            {
                if (webPara.data != null)
                {
                    parainfo = JsonConvert.DeserializeObject<WeChatConditionOfId>(webPara.data.ToString());
                }
            }
            if (msg.Length == 0 && parainfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }			
            if (msg.Length == 0)
            {
                CrmPubUtils.CheckSign(parainfo, webPara.timestamp, webPara.sign, out msg);
            }

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }

            // No field of parainfo is range-checked before this call, so any id rules are left to
            // WeChatGetMemGameRecod.
            WeChatGameProc.WeChatGetMemGameRecod(out rtnData, webPara, parainfo);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
            return;
        }

        /// <summary>
        /// Returns the stores the current game applies to. It requires data and a passing signature
        /// check, with no per-field rule before WeChatGetSaleGameStores.
        /// </summary>
        private void WeChatServerGetSaleGameStores(string reqJsonStr, out string respJsonStr)//获取当前活动适用门店
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            //验证请求参数不为空
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetStoreList parainfo = null;
            if (webPara != null)
            {
                if (webPara.data != null)
                {
                    parainfo = JsonConvert.DeserializeObject<WeChatGetStoreList>(webPara.data.ToString());
                }
            }
            if (msg.Length == 0 && parainfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }			
            if (msg.Length == 0)
            {
                CrmPubUtils.CheckSign(parainfo, webPara.timestamp, webPara.sign, out msg);
            }

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }

            WeChatSellGameProc.WeChatGetSaleGameStores(out rtnData, parainfo, webPara);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
            return;
        }

        /// <summary>
        /// Stores the winner's contact details for a prize. After the signature check it requires a
        /// positive prizeBillId and non-empty signStr, name, mphone and idCard, checked in that
        /// order.
        /// </summary>
        private void WeChatServerSubmitPrizeOwner(string reqJsonStr, out string respJsonStr)//提交中奖人信息
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            //验证请求参数不为空
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSubmitPrizeOwnerInfo parainfo = null;
            if (webPara != null)
            {
                if (webPara.data != null)
                {
                    parainfo = JsonConvert.DeserializeObject<WeChatSubmitPrizeOwnerInfo>(webPara.data.ToString());
                }
            }
            if (msg.Length == 0 && parainfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }			
            if (msg.Length == 0)
            {
                CrmPubUtils.CheckSign(parainfo, webPara.timestamp, webPara.sign, out msg);
            }
            if (msg.Length == 0 && parainfo.prizeBillId <= 0)
            {
                msg = "非法请求：缺少必要参数 奖品单号";
            }
            // signStr is a field inside data, separate from the envelope's sign. Here it is tested
            // only for presence and is forwarded inside parainfo.
            if (msg.Length == 0 && string.IsNullOrEmpty(parainfo.signStr))
            {
                msg = "非法请求：缺少验证参数";
            }
            // name, mphone and idCard use string.IsNullOrEmpty, so a single space is enough to
            // pass each one.
            if (msg.Length == 0 && string.IsNullOrEmpty(parainfo.name))
            {
                msg = "非法请求：缺少必要参数 中奖人姓名";
            }
            if (msg.Length == 0 && string.IsNullOrEmpty(parainfo.mphone))
            {
                msg = "非法请求：缺少必要参数 中奖人手机";
            }
            if (msg.Length == 0 && string.IsNullOrEmpty(parainfo.idCard))
            {
                msg = "非法请求：缺少必要参数 中奖人身份证号";
            }

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }

            // Only name is URL-decoded, and only after validation, so the emptiness check above
            // saw the encoded form. For example, A%20B becomes "A B" and a plus sign becomes a
            // space. mphone and idCard are passed exactly as received.
            parainfo.name = HttpUtility.UrlDecode(parainfo.name);
            WeChatSellGameProc.WeChatSubmitPrizeOwner(out rtnData, parainfo,webPara);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
            return;
        }

        /// <summary>
        /// Confirms points for an activity. It requires data, a passing signature check and a
        /// positive jlbh, and hands the request to WeChatVipCalcRSaleBillCent rather than a game
        /// processing class.
        /// </summary>
        private void WeChatServerVipConfirmJifen(string reqJsonStr, out string respJsonStr)//活动提交确认积分
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            //验证请求参数不为空
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatConfirmJifen parainfo = null;
            if (webPara != null)
            {
                if (webPara.data != null)
                {
                    parainfo = JsonConvert.DeserializeObject<WeChatConfirmJifen>(webPara.data.ToString());
                }
            }
            if (msg.Length == 0 && parainfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }			
            if (msg.Length == 0)
            {
                CrmPubUtils.CheckSign(parainfo, webPara.timestamp, webPara.sign, out msg);
            }
            // jlbh 0 and negatives are rejected; 1 and above go through.
            if (msg.Length == 0 && parainfo.jlbh <= 0)
            {
                msg = "非法请求：缺少必要参数  单号";
            }
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }

            WeChatVipCalcRSaleBillCent.WeChatVipConfirmJifen(out rtnData, parainfo, webPara);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
            return;
        }

        /// <summary>
        /// Sends a verification code to a mobile number. Validation is data presence, the signature
        /// check and a non-empty mobile, and the request then goes to WeChatBuyGiftCardProc.
        /// </summary>
        private void WeChatServerSubmitGiftCardSendVerifyCode(string reqJsonStr, out string respJsonStr)//发送验证码
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            //验证请求参数不为空
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSendVerifyCode parainfo = null;
            if (webPara != null)
            {
                if (webPara.data != null)
                {
                    parainfo = JsonConvert.DeserializeObject<WeChatSendVerifyCode>(webPara.data.ToString());
                }
            }
            if (msg.Length == 0 && parainfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }			
            if (msg.Length == 0)
            {
                // Here the boolean is read. A false result replaces whatever text the check left
                // in msg with the fixed 签名失败, so the caller never sees the check's own detail. A
                // true result keeps msg as the check set it, and a non-empty value there still
                // stops the request.
                bool flag = CrmPubUtils.CheckSign(parainfo, webPara.timestamp, webPara.sign, out msg);
                if (!flag)
                {
                    msg = "签名失败";
                }
            }
            // mobile is checked only for presence. Its format and length are not examined before
            // the code is sent.
            if (msg.Length == 0 && string.IsNullOrEmpty(parainfo.mobile))
            {
                msg = "非法请求：缺少必要参数 手机号";
            }

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }

            WeChatBuyGiftCardProc.WeChatSubmitGiftCardSendVerifyCode(out rtnData, parainfo, webPara);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
        }

        /// <summary>
        /// Validates exactly as the previous handler (data, signature with the fixed failure text,
        /// non-empty mobile), then calls WeChatSubmitGiftCardSendVerifyCodePass instead.
        /// </summary>
        private void WeChatServerSubmitGiftCardSendVerifyCodePass(string reqJsonStr, out string respJsonStr)//发送验证码
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            //验证请求参数不为空
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSendVerifyCode parainfo = null;
            if (webPara != null)
            {
                if (webPara.data != null)
                {
                    parainfo = JsonConvert.DeserializeObject<WeChatSendVerifyCode>(webPara.data.ToString());
                }
            }
            if (msg.Length == 0 && parainfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }			
            if (msg.Length == 0)
            {
                bool flag = CrmPubUtils.CheckSign(parainfo, webPara.timestamp, webPara.sign, out msg);
                if (!flag)
                {
                    msg = "签名失败";
                }
            }
            if (msg.Length == 0 && string.IsNullOrEmpty(parainfo.mobile))
            {
                msg = "非法请求：缺少必要参数 手机号"; ;
            }
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }

            WeChatBuyGiftCardProc.WeChatSubmitGiftCardSendVerifyCodePass(out rtnData, parainfo, webPara);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
        }

        /// <summary>
        /// Returns the carousel images. Nothing beyond a non-empty body is required, and only the
        /// envelope is passed on.
        /// </summary>
        private void WeChatServerGetImgList(string reqJsonStr, out string respJsonStr)//获取轮播图
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            //验证请求参数不为空
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }

            WeChatBuyGiftCardProc.WeChatGetImgList(out rtnData, webPara);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
        }

        /// <summary>
        /// Looks up an account for the gift-card flow. It requires data, a passing signature check
        /// with the fixed failure text, and a vaildType of at least -1.
        /// </summary>
        private void WeChatServerGetGiftCardAccount(string reqJsonStr, out string respJsonStr)//根据手机号查询账户
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            //验证请求参数不为空
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetGiftCard parainfo = null;
            if (webPara != null)
            {
                if (webPara.data != null)
                {
                    parainfo = JsonConvert.DeserializeObject<WeChatGetGiftCard>(webPara.data.ToString());
                }
            }
            if (msg.Length == 0 && parainfo == null)
            {
                msg = "非法请求：缺少必要参数data";
            }			
            if (msg.Length == 0)
            {
                bool flag = CrmPubUtils.CheckSign(parainfo, webPara.timestamp, webPara.sign, out msg);
                if (!flag)
                {
                    msg = "签名失败";
                }
            }
            // The lower bound is -1, not 0. For example, vaildType -1 and 0 both pass, while -2
            // gets the account-type message.
            if (msg.Length == 0 && parainfo.vaildType < -1)
            {
                msg = "非法请求：缺少必要参数账户类型vaildType";
            }
            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }

            // The account lookup is done by WeChatGetGiftCardOrderByType with the payload first
            // and the envelope second.
            WeChatBuyGiftCardProc.WeChatGetGiftCardOrderByType(out rtnData, parainfo, webPara);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
        }

        /// <summary>
        /// Returns the gift-card rule. As with the sales-game rule lookup, data is optional and
        /// parainfo may reach WeChatGetGiftCardRule as null.
        /// </summary>
        private void WeChatServerGetGiftCardRule(string reqJsonStr, out string respJsonStr)//获取消费规则
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            //验证请求参数不为空
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetgiftRule parainfo = null;
            if (webPara != null)
            {
                if (webPara.data != null)
                {
                    parainfo = JsonConvert.DeserializeObject<WeChatGetgiftRule>(webPara.data.ToString());
                }
            }

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }

            // The envelope is passed before the payload here, unlike the other
            // WeChatBuyGiftCardProc calls in this class.
            WeChatBuyGiftCardProc.WeChatGetGiftCardRule(out rtnData, webPara, parainfo);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
        }

        /// <summary>
        /// Returns the card images. Only a non-empty body is required, and WeChatGetCardImg
        /// receives the envelope alone.
        /// </summary>
        private void WeChatServerGetCardImgList(string reqJsonStr, out string respJsonStr)//获取卡图
        {
            respJsonStr = string.Empty;//记录返回的respJsonStr
            CrmAppInterface rtnData = new CrmAppInterface();
            string msg = string.Empty;//保存错误信息
            //验证请求参数不为空
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                msg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, msg); return;
            }

            AppHtml5Interface webPara = new AppHtml5Interface();
            webPara = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (msg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, msg); return;
            }

            WeChatBuyGiftCardProc.WeChatGetCardImg(out rtnData, webPara);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rtnData).Replace("\r\n", "");
        }
    }
}
