/*
 * Handles the WeChat requests for point-based gift and coupon exchange, brand and category
 * browsing, store floors, wish-list "gift love" entries, brand follows, exchange records and
 * complaint records. The constants pair each request with a method-name string, and each private
 * method handles one request: it parses the JSON envelope, pulls the typed `data` payload out of
 * it where one is needed, checks the signature and required fields, then hands the envelope and
 * payload to a processor class. Each processor returns its result through an `out
 * CrmAppInterface`, which is serialized into the response string. Failures are reported through
 * `SpellFailJson`.
 */
using System;
using System.Web;
using System.Web.SessionState;
using Newtonsoft.Json;

namespace BravaLia.Crm.AppServer.Web
{
    public partial class WXHandler : IHttpHandler
    {

        /// <summary>
        /// Method-name strings for point-based gift exchange; the MC variants serve the three
        /// exchange pages, per their notes. These constant names also appear as request types
        /// below: in a type position (a declaration or a generic argument) C# looks up only types,
        /// so those uses resolve to the payload classes, not to these strings.
        /// </summary>
        const string WeChatSubmitGiftByCent = "WeChat.submitGiftByCent";//兑换礼品
        const string WeChatGetGiftByCentDetailMC = "WeChat.getGiftByCentDetailMC";//礼品详情--三个兑换页面通用
        const string WeChatSubmitGiftByCentMC = "WeChat.submitGiftByCentMC";//兑换礼品--三个兑换页面通用

        /// <summary>
        /// Method-name strings for the brand, category, product and store-floor views. Some payload
        /// types are reused across several of these requests, so the constant name does not always
        /// match the type that is parsed.
        /// </summary>
        const string WeChatGetBrandShow = "WeChat.getBrandShow";//获取圈圈首页信息 
        const string WeChatGetBrandDetail = "WeChat.getBrandDetail";//获取品牌详情    
        const string WeChatSubmitBrandAttention = "WeChat.submitBrandAttention";//提交品牌详情
        const string WeChatGetCategoryBrand = "WeChat.getCategoryBrand";//获取圈圈分类大类页
        const string WeChatGetLittleCategory = "WeChat.getLittleCategory";//获取圈圈分类小类页
        const string WeChatGetCategoryList = "WeChat.getCategoryList";//获取圈圈分类大类列表--扫码页面专用
        const string WeChatGetBrandListLetter = "WeChat.BrandListLetter";//获取圈圈品牌列表字母索引
        const string WeChatGetCategoryBrandDetail = "WeChat.getCategoryBrandDetail";//获取圈圈分类详情页
        const string WeChatGetBrandProductDetail = "WeChat.getBrandProductDetail";//获取圈圈品牌分类页
        const string WeChatGetProductDetail = "WeChat.getProductDetail";//获取圈圈商品详情
        const string WeChatGetStoreFloorList = "WeChat.getStoreFloorList";//获取楼层/门店列表

        /// <summary>
        /// Method-name strings for wish-list ("gift love") entries and brand follows. Only the
        /// submit request carries a payload.
        /// </summary>
        const string WeChatSubmitGiftLove = "WeChat.submitGiftLove";//添加心意
        const string WeChatGetBrandAttention = "WeChat.getBrandAttention";//获取圈圈关注
        const string WeChatGetGiftLove = "WeChat.getGiftLove";//获取心意

        /// <summary>
        /// Method-name strings for coupon exchange. The rule query takes no payload, while the
        /// submit request carries a list of items that are checked one by one.
        /// </summary>
        const string WeChatGetCouponByCentRule = "WeChat.getCouponByCentRule";//获取积分兑换优惠券规则
        const string WeChatSubmitCouponByCent = "WeChat.submitCouponByCent";//兑换优惠券

        /// <summary>
        /// Method-name strings for the point and gift exchange histories. Both handlers pass only
        /// the envelope onward.
        /// </summary>
        const string WeChatGetCentExchangeRecord = "WeChat.getCentExchangeRecord";//积分兑换记录
        const string WeChatGetGiftExchangeRecord = "WeChat.getGiftExchangeRecord";//礼品兑换记录

        /// <summary>
        /// Returns the detail of one gift for one exchange rule. Steps: reject an empty body, parse
        /// the envelope, parse `data` into the detail type, check the signature, require a positive
        /// `billId` and then a positive `giftId`. Each check runs only while `vipErrorText` is
        /// still empty, so the first failing check supplies the one error message returned. Only a
        /// request that passes all checks reaches `WeChatGiftByCentProc`.
        /// </summary>
        private void WeChatServerGetGiftByCentDetailMC(string reqJsonStr, out string respJsonStr)
        {
            // An `out` parameter must be assigned on every path. Setting it first keeps the early
            // returns valid even before a failure JSON is built.
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            // Holds the first error found and also acts as the gate for every later check. An
            // empty string means "no error yet", so any step that leaves text here stops the
            // request.
            string vipErrorText = string.Empty;

            // A null or zero-length body fails at once with a generic message. The JSON parser is
            // never called with empty input.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            // Replaces the freshly created instance, so that instance is never used. With
            // Newtonsoft, malformed JSON throws and leaves this method uncaught, while the literal
            // `null` gives back null.
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // Starts as null so that a missing envelope, or a missing `data` member, both end in
            // the "missing data" error below.
            WeChatGetGiftByCentDetailMC param = null;
            // The `data` member is turned back into text and parsed a second time, into the
            // payload type. Envelope fields such as `timestamp` and `sign` stay on `jsonData` for
            // the signature check.
            if (jsonData != null && jsonData.data != null)
            {
                param = JsonConvert.DeserializeObject<WeChatGetGiftByCentDetailMC>(jsonData.data.ToString());
            }

            // Reached when the envelope was null, had no `data`, or `data` parsed to null. Because
            // `jsonData` is only dereferenced after this gate, the signature step never sees a
            // null envelope.
            if (vipErrorText.Length == 0 && param == null)
            {
                vipErrorText = "非法请求：缺少必要参数data";
            }

            if (vipErrorText.Length == 0)
            {
                // The signature check receives the parsed payload plus the envelope's `timestamp`
                // and `sign`. On failure its own `out` text is overwritten with a fixed message.
                // On success the later checks still run only if the text it wrote out is empty.
                bool checkSignOk = CrmPubUtils.CheckSign(param, jsonData.timestamp, jsonData.sign, out vipErrorText);
                if (!checkSignOk)
                {
                    vipErrorText = "签名失败";
                }
            }

            if (vipErrorText.Length == 0)
            {
                // The negated `> 0` test rejects zero and negative IDs alike, since an unset
                // integer member deserializes as 0. For example, `billId` 0 yields the rule-ID
                // message and `billId` 7 passes.
                if (!(param.billId > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 规则ID";
                }
            }

            if (vipErrorText.Length == 0)
            {
                // Checked only after `billId` passes. A payload with both IDs at 0 therefore
                // reports only the rule-ID message, never the gift-ID one.
                if (!(param.giftId > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 礼品ID";
                }
            }

            // The single exit for every validation failure. All of them use the same code 2 with
            // whichever message was set first.
            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            // The processor must assign `respStruct` because it is an `out` argument. The instance
            // created at the top of the method is therefore always replaced.
            WeChatGiftByCentProc.WeChatGetGiftByCentDetailMC(out respStruct, param, jsonData);

            // Serializes the processor's result and removes every CR-LF pair, so the response
            // becomes one line. A bare LF is not matched by this replacement and stays.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }
        /// <summary>
        /// Submits a point exchange for a gift. It follows the same pipeline as the detail request
        /// and adds a third required field, `giftNumber`, checked after the two IDs. The result
        /// comes from `WeChatGiftByCentProc.WeChatSubmitGiftByCent`.
        /// </summary>
        private void WeChatServerSubmitGiftByCent(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatSubmitGiftByCent param = null;
            if (jsonData != null && jsonData.data != null)
            {
                param = JsonConvert.DeserializeObject<WeChatSubmitGiftByCent>(jsonData.data.ToString());
            }

            if (vipErrorText.Length == 0 && param == null)
            {
                vipErrorText = "非法请求：缺少必要参数data";
            }

            if (vipErrorText.Length == 0)
            {
                bool checkSignOk = CrmPubUtils.CheckSign(param, jsonData.timestamp, jsonData.sign, out vipErrorText);
                if (!checkSignOk)
                {
                    vipErrorText = "签名失败";
                }
            }

            if (vipErrorText.Length == 0)
            {
                if (!(param.billId > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 规则ID";
                }
            }

            if (vipErrorText.Length == 0)
            {
                if (!(param.giftId > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 礼品ID";
                }
            }

            if (vipErrorText.Length == 0)
            {
                // The quantity must be at least 1. For example, `giftNumber` 0, or a member absent
                // from `data`, gives the quantity message, while 2 passes through to the
                // processor.
                if (!(param.giftNumber > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 礼品数量";
                }
            }

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatGiftByCentProc.WeChatSubmitGiftByCent(out respStruct, param, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }
        /// <summary>
        /// Submit variant shared by the three exchange pages. It checks the same `billId`, `giftId`
        /// and `giftNumber` as the plain submit, then also checks `storeId`, and the processor is
        /// the MC method of `WeChatGiftByCentProc`.
        /// </summary>
        private void WeChatServerSubmitGiftByCentMC(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatSubmitGiftByCentMC param = null;
            if (jsonData != null && jsonData.data != null)
            {
                param = JsonConvert.DeserializeObject<WeChatSubmitGiftByCentMC>(jsonData.data.ToString());
            }

            if (vipErrorText.Length == 0 && param == null)
            {
                vipErrorText = "非法请求：缺少必要参数data";
            }

            if (vipErrorText.Length == 0)
            {
                bool checkSignOk = CrmPubUtils.CheckSign(param, jsonData.timestamp, jsonData.sign, out vipErrorText);
                if (!checkSignOk)
                {
                    vipErrorText = "签名失败";
                }
            }

            if (vipErrorText.Length == 0)
            {
                if (!(param.billId > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 规则ID";
                }
            }

            if (vipErrorText.Length == 0)
            {
                if (!(param.giftId > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 礼品ID";
                }
            }

            if (vipErrorText.Length == 0)
            {
                if (!(param.giftNumber > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 礼品数量";
                }
            }

            if (vipErrorText.Length == 0)
            {
                // Unlike the other IDs, zero is accepted here. `storeId` 0 (also the value when
                // the member is absent) passes, and only a negative value such as -1 produces the
                // store-ID message.
                if (!(param.storeId >= 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 门店ID";
                }
            }

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatGiftByCentProc.WeChatSubmitGiftByCentMC(out respStruct, param, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }
        /// <summary>
        /// Submits a gift exchange through `WeChatCanExchangeGiftProc` using the
        /// `WeChatNormalExchangeGift` payload. No method-name constant in this part maps to it. It
        /// validates `billId`, `giftId` and `giftNumber` in that order.
        /// </summary>
        private void WeChatServerSubmitGiftChangeByCent(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatNormalExchangeGift param = null;
            if (jsonData != null && jsonData.data != null)
            {
                param = JsonConvert.DeserializeObject<WeChatNormalExchangeGift>(jsonData.data.ToString());
            }

            if (vipErrorText.Length == 0 && param == null)
            {
                vipErrorText = "非法请求：缺少必要参数data";
            }

            if (vipErrorText.Length == 0)
            {
                bool checkSignOk = CrmPubUtils.CheckSign(param, jsonData.timestamp, jsonData.sign, out vipErrorText);
                if (!checkSignOk)
                {
                    vipErrorText = "签名失败";
                }
            }

            if (vipErrorText.Length == 0)
            {
                // The same positive-ID test as the other handlers. The message here names `billId`
                // as a record number rather than a rule ID.
                if (!(param.billId > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 记录编号";
                }
            }

            if (vipErrorText.Length == 0)
            {
                if (!(param.giftId > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 礼品ID";
                }
            }

            if (vipErrorText.Length == 0)
            {
                if (!(param.giftNumber > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 礼品数量";
                }
            }

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatCanExchangeGiftProc.WeChatSubmitExchangeGift(out respStruct, param, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }
        /// <summary>
        /// Returns the home view of brands. No payload is parsed and no signature is checked: only
        /// the body is required to be non-empty before the envelope goes to `WeChatBrandProc`.
        /// </summary>
        private void WeChatServerGetBrandShow(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            // Only the envelope is parsed. Whatever it holds, including null for a JSON `null`
            // body, goes straight to the processor, because `vipErrorText` is never set after the
            // empty-body check.
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatBrandProc.WeChatGetBrandShow(out respStruct, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }
        /// <summary>
        /// Returns one brand's detail. The payload must parse, carry a valid signature and name a
        /// positive `brandId` before `WeChatBrandProc.WeChatGetBrandDetail` is called.
        /// </summary>
        private void WeChatServerGetBrandDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetBrandDetail param = null;
            if (jsonData != null && jsonData.data != null)
            {
                param = JsonConvert.DeserializeObject<WeChatGetBrandDetail>(jsonData.data.ToString());
            }

            if (vipErrorText.Length == 0 && param == null)
            {
                vipErrorText = "非法请求：缺少必要参数data";
            }

            if (vipErrorText.Length == 0)
            {
                bool checkSignOk = CrmPubUtils.CheckSign(param, jsonData.timestamp, jsonData.sign, out vipErrorText);
                if (!checkSignOk)
                {
                    vipErrorText = "签名失败";
                }
            }

            if (vipErrorText.Length == 0)
            {
                // `brandId` 0 or below stops the request with the brand-ID message. Because this
                // is the last check, it is only reached once the signature has passed.
                if (!(param.brandId > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 商标ID";
                }
            }

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatBrandProc.WeChatGetBrandDetail(out respStruct, param, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }
        /// <summary>
        /// Records a brand follow. It reuses the brand-detail payload type, so the accepted input
        /// and the checks are identical to the detail request; only the processor method differs.
        /// </summary>
        private void WeChatServerSubmitBrandAttention(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetBrandDetail param = null;
            if (jsonData != null && jsonData.data != null)
            {
                param = JsonConvert.DeserializeObject<WeChatGetBrandDetail>(jsonData.data.ToString());
            }

            if (vipErrorText.Length == 0 && param == null)
            {
                vipErrorText = "非法请求：缺少必要参数data";
            }

            if (vipErrorText.Length == 0)
            {
                bool checkSignOk = CrmPubUtils.CheckSign(param, jsonData.timestamp, jsonData.sign, out vipErrorText);
                if (!checkSignOk)
                {
                    vipErrorText = "签名失败";
                }
            }

            if (vipErrorText.Length == 0)
            {
                if (!(param.brandId > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 商标ID";
                }
            }

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatBrandProc.WeChatSubmitBrandAttention(out respStruct, param, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }
        /// <summary>
        /// Returns the top-level category page. It has the same unsigned, envelope-only flow as the
        /// brand home view, with `WeChatCategoryProc` as the processor.
        /// </summary>
        private void WeChatServerGetCategoryBrand(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatCategoryProc.WeChatGetCategoryBrand(out respStruct, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }
        /// <summary>
        /// Returns the sub-categories of one category. The payload must be signed and must carry a
        /// positive `categoryId`.
        /// </summary>
        private void WeChatServerGetLittleCategory(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetLittleCategory param = null;
            if (jsonData != null && jsonData.data != null)
            {
                param = JsonConvert.DeserializeObject<WeChatGetLittleCategory>(jsonData.data.ToString());
            }

            if (vipErrorText.Length == 0 && param == null)
            {
                vipErrorText = "非法请求：缺少必要参数data";
            }

            if (vipErrorText.Length == 0)
            {
                bool checkSignOk = CrmPubUtils.CheckSign(param, jsonData.timestamp, jsonData.sign, out vipErrorText);
                if (!checkSignOk)
                {
                    vipErrorText = "签名失败";
                }
            }

            if (vipErrorText.Length == 0)
            {
                // For example, `categoryId` 0 fails with the category-ID message and 12 passes. No
                // upper bound is checked here.
                if (!(param.categoryId > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 分类ID";
                }
            }

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatCategoryProc.WeChatGetLittleCategory(out respStruct, param, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }
        /// <summary>
        /// Returns the category list. It reuses the sub-category payload type, so a positive
        /// `categoryId` and a valid signature are required here as well before
        /// `WeChatGetCategoryList` runs.
        /// </summary>
        private void WeChatServerGetCategoryList(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetLittleCategory param = null;
            if (jsonData != null && jsonData.data != null)
            {
                param = JsonConvert.DeserializeObject<WeChatGetLittleCategory>(jsonData.data.ToString());
            }

            if (vipErrorText.Length == 0 && param == null)
            {
                vipErrorText = "非法请求：缺少必要参数data";
            }

            if (vipErrorText.Length == 0)
            {
                bool checkSignOk = CrmPubUtils.CheckSign(param, jsonData.timestamp, jsonData.sign, out vipErrorText);
                if (!checkSignOk)
                {
                    vipErrorText = "签名失败";
                }
            }

            if (vipErrorText.Length == 0)
            {
                if (!(param.categoryId > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 分类ID";
                }
            }

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatCategoryProc.WeChatGetCategoryList(out respStruct, param, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }

        /// <summary>
        /// Returns the letter index for the brand list. Like the other payload-free requests, only
        /// a non-empty body is required.
        /// </summary>
        private void WeChatServerGetBrandListLetter(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatCategoryProc.WeChatGetBrandListLetter(out respStruct, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }

        /// <summary>
        /// Returns the detail page for one category. It parses the same sub-category payload and
        /// applies the same signature and `categoryId` checks as the two category handlers above.
        /// </summary>
        private void WeChatServerGetCategoryBrandDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetLittleCategory param = null;
            if (jsonData != null && jsonData.data != null)
            {
                param = JsonConvert.DeserializeObject<WeChatGetLittleCategory>(jsonData.data.ToString());
            }

            if (vipErrorText.Length == 0 && param == null)
            {
                vipErrorText = "非法请求：缺少必要参数data";
            }

            if (vipErrorText.Length == 0)
            {
                bool checkSignOk = CrmPubUtils.CheckSign(param, jsonData.timestamp, jsonData.sign, out vipErrorText);
                if (!checkSignOk)
                {
                    vipErrorText = "签名失败";
                }
            }

            if (vipErrorText.Length == 0)
            {
                if (!(param.categoryId > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 分类ID";
                }
            }

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatCategoryProc.WeChatGetCategoryBrandDetail(out respStruct, param, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }
        /// <summary>
        /// Returns a brand's product view. It uses the brand-detail payload and requires a positive
        /// `brandId`; the error wording differs slightly from the brand-detail handler, but the
        /// test is the same.
        /// </summary>
        private void WeChatServerGetBrandProductDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetBrandDetail param = null;
            if (jsonData != null && jsonData.data != null)
            {
                param = JsonConvert.DeserializeObject<WeChatGetBrandDetail>(jsonData.data.ToString());
            }

            if (vipErrorText.Length == 0 && param == null)
            {
                vipErrorText = "非法请求：缺少必要参数data";
            }

            if (vipErrorText.Length == 0)
            {
                bool checkSignOk = CrmPubUtils.CheckSign(param, jsonData.timestamp, jsonData.sign, out vipErrorText);
                if (!checkSignOk)
                {
                    vipErrorText = "签名失败";
                }
            }

            if (vipErrorText.Length == 0)
            {
                if (!(param.brandId > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 品牌ID";
                }
            }

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatBrandProc.WeChatGetBrandProductDetail(out respStruct, param, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }
        /// <summary>
        /// Returns one product's detail. The only field check after the signature is that
        /// `productId` is positive.
        /// </summary>
        private void WeChatServerGetProductDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetProductDetail param = null;
            if (jsonData != null && jsonData.data != null)
            {
                param = JsonConvert.DeserializeObject<WeChatGetProductDetail>(jsonData.data.ToString());
            }

            if (vipErrorText.Length == 0 && param == null)
            {
                vipErrorText = "非法请求：缺少必要参数data";
            }

            if (vipErrorText.Length == 0)
            {
                bool checkSignOk = CrmPubUtils.CheckSign(param, jsonData.timestamp, jsonData.sign, out vipErrorText);
                if (!checkSignOk)
                {
                    vipErrorText = "签名失败";
                }
            }

            if (vipErrorText.Length == 0)
            {
                if (!(param.productId > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 商品ID";
                }
            }

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatBrandProc.WeChatGetProductDetail(out respStruct, param, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }

        /// <summary>
        /// Returns the floor and store list through `WeChatStoreInfoProc`. No payload is parsed and
        /// no signature is checked.
        /// </summary>
        private void WeChatServerGetStoreFloorList(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatStoreInfoProc.WeChatGetStoreFloorList(out respStruct, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }

        /// <summary>
        /// Adds or changes a wish-list entry for a gift. The signed payload must give a positive
        /// `giftId` and a non-empty `action` string, checked in that order, before
        /// `WeChatGiftLoveProc` is called.
        /// </summary>
        private void WeChatServerSubmitGiftLove(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGiftLove param = null;
            if (jsonData != null && jsonData.data != null)
            {
                param = JsonConvert.DeserializeObject<WeChatGiftLove>(jsonData.data.ToString());
            }

            if (vipErrorText.Length == 0 && param == null)
            {
                vipErrorText = "非法请求：缺少必要参数data";
            }

            if (vipErrorText.Length == 0)
            {
                bool checkSignOk = CrmPubUtils.CheckSign(param, jsonData.timestamp, jsonData.sign, out vipErrorText);
                if (!checkSignOk)
                {
                    vipErrorText = "签名失败";
                }
            }

            if (vipErrorText.Length == 0)
            {
                if (!(param.giftId > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 礼品ID";
                }
            }

            if (vipErrorText.Length == 0)
            {
                // Rejects both a null and a zero-length `action`. A whitespace-only value such as
                // " " has length 1 and passes, and the content of the string is not checked here.
                if (!(param.action != null && param.action.Length > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 操作状态";
                }
            }

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatGiftLoveProc.WeChatSubmitGiftLove(out respStruct, param, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }
        /// <summary>
        /// Returns the caller's followed brands. Only the envelope is sent to `WeChatBrandProc`, so
        /// any identifying data must come from the envelope itself.
        /// </summary>
        private void WeChatServerGetBrandAttention(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatBrandProc.WeChatGetBrandAttention(out respStruct, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }

        /// <summary>
        /// Returns the wish-list entries. It has the same envelope-only flow as the follow list,
        /// handled by `WeChatGiftLoveProc`.
        /// </summary>
        private void WeChatServerGetGiftLove(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatGiftLoveProc.WeChatGetGiftLove(out respStruct, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }

        /// <summary>
        /// Returns the rules for exchanging points for coupons. No payload and no signature are
        /// checked before `WeChatCouponByCentProc` is called.
        /// </summary>
        private void WeChatServerGetCouponByCentRule(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatCouponByCentProc.WeChatGetCouponByCentRule(out respStruct, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }

        /// <summary>
        /// Submits one or more point-for-coupon exchanges in a single request. After the signature
        /// passes, the item list must be non-empty and every item must be valid. One bad item
        /// rejects the whole request before the processor is called.
        /// </summary>
        private void WeChatServerSubmitCouponByCent(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSubmitCouponByCentCon param = null;
            if (jsonData != null && jsonData.data != null)
            {
                param = JsonConvert.DeserializeObject<WeChatSubmitCouponByCentCon>(jsonData.data.ToString());
            }

            if (vipErrorText.Length == 0 && param == null)
            {
                vipErrorText = "非法请求：缺少必要参数data";
            }

            if (vipErrorText.Length == 0)
            {
                bool checkSignOk = CrmPubUtils.CheckSign(param, jsonData.timestamp, jsonData.sign, out vipErrorText);
                if (!checkSignOk)
                {
                    vipErrorText = "签名失败";
                }
            }

            if (vipErrorText.Length == 0)
            {
                // A missing list and an empty list both fail here. This also keeps the loop below
                // from running on null.
                if (!(param.itemSub != null && param.itemSub.Count > 0))
                {
                    vipErrorText = "非法请求：缺少必要参数 兑换列表";
                }
            }

            if (vipErrorText.Length == 0)
            {
                // Checks items in order and stops at the first bad one. For example, with items
                // {billId 5, point 100} and {billId 0, point 50}, the first passes, the second
                // stops the loop with the rule-ID message, and nothing is submitted.
                for (int i = 0; i < param.itemSub.Count; i++)
                {
                    if (!(param.itemSub[i].billId > 0))
                    {
                        vipErrorText = "非法请求：缺少必要参数 规则ID";
                        break;
                    }
                    // Within an item, `billId` is tested before `point`. An item with `point` 0 or
                    // negative fails only if its `billId` was positive.
                    if (param.itemSub[i].point <= 0)
                    {
                        vipErrorText = "非法请求：缺少必要参数 兑换积分";
                        break;
                    }
                }
            }

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatCouponByCentProc.WeChatSubmitCouponByCent(out respStruct, param, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }

        /// <summary>
        /// Returns the point exchange history. Only the envelope is parsed and forwarded to
        /// `WeChatCentExchangeRecordProc`.
        /// </summary>
        private void WeChatServerGetCentExchangeRecord(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatCentExchangeRecordProc.WeChatGetCentExchangeRecord(out respStruct, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }

        /// <summary>
        /// Returns the gift exchange history through the same record processor, again with the
        /// envelope only.
        /// </summary>
        private void WeChatServerGetGiftExchangeRecord(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatCentExchangeRecordProc.WeChatGetGiftExchangeRecord(out respStruct, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }

        /// <summary>
        /// Returns complaint records. No method-name constant in this part maps to it. It parses a
        /// payload when `data` is present but checks neither the signature nor any field.
        /// </summary>
        private void WeChatServerGetComplaintRecord(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;

            //初始化应答数据结构
            CrmAppInterface respStruct = new CrmAppInterface();

            string vipErrorText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                vipErrorText = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            //解释请求JSON
            AppHtml5Interface jsonData = new AppHtml5Interface();
            jsonData = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            // Left null when the envelope or its `data` is missing. Since no check follows, that
            // null is what `WeChatComplaintsProc` receives.
            WeChatGetComplaintRecord_P param = null;
            if (jsonData != null && jsonData.data != null)
            {
                param = JsonConvert.DeserializeObject<WeChatGetComplaintRecord_P>(jsonData.data.ToString());
            }

            if (vipErrorText.Length > 0)
            {
                //返回失败应答
                respJsonStr = SpellFailJson(2, vipErrorText);
                return;
            }

            WeChatComplaintsProc.WeChatGetComplaintRecord(out respStruct, param, jsonData);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respStruct).Replace("\r\n", "");
        }

    }
}
