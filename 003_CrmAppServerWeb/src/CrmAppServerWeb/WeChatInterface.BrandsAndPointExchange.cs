/*
 * Serves WeChat-side requests for exchanging points for gifts or coupons, browsing brands,
 * categories, products and store floors, liking gifts, and reading exchange and complaint records;
 * each handler takes a JSON request string and writes a JSON response string through an out
 * parameter. Every handler first rejects a null or empty body and deserializes it into the
 * AppHtml5Interface envelope. All handlers that read a typed payload except the complaint-record
 * one parse the envelope's data a second time, verify the signature over that payload with the
 * envelope's timestamp and sign, then check required fields in a fixed order. The first failure
 * becomes a paraErr fail JSON from SpellFailJson; otherwise a Proc class fills a CrmAppInterface,
 * which is serialized with short dates and stripped of CRLF pairs. The handlers keep all their
 * state in locals.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.SessionState;
using BravaLia.Crm.AppServer;
using Newtonsoft.Json;

namespace CrmAppServerWeb
{
    public partial class WeChatInterface : IHttpHandler
    {
        /// <summary>
        /// 积分 兑换礼品
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitGiftChangeByCent(string reqJsonStr, out string respJsonStr)
        {
            // respJsonStr must be assigned before any return because it is an out parameter; each
            // exit below overwrites it with either a fail JSON or the serialized result.
            respJsonStr = string.Empty;
            // The Proc call at the end assigns retInf through its out argument, so this instance
            // is replaced before it is serialized.
            CrmAppInterface retInf = new CrmAppInterface();
            // reqErrMsg is the single failure flag for the method: each later check runs only
            // while it is still empty, so the message of the first failing check is the one
            // reported.
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                // A null body and a "" body take the same early return with the paraErr result
                // code cast to int.
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            // Malformed JSON makes DeserializeObject throw, and nothing here catches it; a body
            // holding the JSON literal null gives a null envelope, which the guard below turns
            // into the missing-data message.
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatNormalExchangeGift para = null;
            if (Html5para != null && Html5para.data != null)
            {
                // The envelope's data member is turned into a string and parsed again into the
                // typed gift-exchange payload, while timestamp and sign stay on Html5para for the
                // signature step.
                para = JsonConvert.DeserializeObject<WeChatNormalExchangeGift>(Html5para.data.ToString());
            }
            // para stays null when the envelope is null, when data is null, or when data parses to
            // null; all three cases report the same missing-data message.
            if (reqErrMsg.Length == 0 && para == null)
            {
                reqErrMsg = "非法请求：缺少必要参数data";
            }
            //签名校验
            if (reqErrMsg.Length == 0)
            {
                // This runs only with a non-null para, which also guarantees Html5para is
                // non-null. CheckSign writes a message into reqErrMsg through out; on a false
                // result that text is replaced by the fixed signature-failure message, and on
                // success the field checks below run only if what it wrote back is empty.
                bool isTrue = CrmPubUtils.CheckSign(para,  Html5para.timestamp, Html5para.sign, out reqErrMsg);
                if (isTrue == false)
                {
                    reqErrMsg = "签名失败";
                }
            }
            if (reqErrMsg.Length == 0)
            {
                // Field checks come after the signature step, so a badly signed request reports
                // the signature failure even if its IDs are also invalid. Example with a valid
                // sign: billId 5, giftId 0, giftNumber 0 reports only the gift ID message, because
                // the quantity check is skipped once reqErrMsg is set.
                if (para.billId <= 0)
                {
                    reqErrMsg = "非法请求：缺少必要参数 记录编号";
                }
            }
            if (reqErrMsg.Length == 0)
            {
                if (para.giftId <= 0)
                {
                    reqErrMsg = "非法请求：缺少必要参数 礼品ID";
                }
            }
            if (reqErrMsg.Length == 0)
            {
                // Zero and negative quantities are both rejected; any positive count passes, with
                // no upper bound checked here.
                if (para.giftNumber <= 0)
                {
                    reqErrMsg = "非法请求：缺少必要参数 礼品数量";
                }
            }
            //处理
            if (reqErrMsg.Length > 0)
            {
                // Every validation failure shares the paraErr code, so only the message text tells
                // the caller which check failed.
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // The Proc receives both the typed payload and the whole envelope, so it can read
            // envelope fields beyond data; it assigns retInf through out.
            WeChatCanExchangeGiftProc.WeChatSubmitExchangeGift(out retInf, para,Html5para);
            // Json_ToShortDateString serializes the result, then each "\r\n" pair is removed so
            // the response is a single line; a lone "\n" with no "\r" before it is left in place.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }

        /// <summary>
        ///  获取品牌展示
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetBrandShow(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retInf = new CrmAppInterface();
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            // This handler reads no typed payload: after the empty-body guard the envelope goes
            // straight to the Proc, and it is null when the body was the JSON literal null.
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            //处理
            if (reqErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // WeChatBrandProc builds the brand display result from the envelope alone and assigns
            // retInf through out.
            WeChatBrandProc.WeChatGetBrandShow(out retInf, Html5para);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取品牌详情
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetBrandDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retInf = new CrmAppInterface();
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetBrandDetail para = null;
            if (Html5para != null && Html5para.data != null)
            {
                // The data member is parsed as a WeChatGetBrandDetail payload; its brandId is the
                // only field this handler checks.
                para = JsonConvert.DeserializeObject<WeChatGetBrandDetail>(Html5para.data.ToString());
            }
            if (reqErrMsg.Length == 0 && para == null)
            {
                reqErrMsg = "非法请求：缺少必要参数data";
            }
            //签名校验
            if (reqErrMsg.Length == 0)
            {
                // Same signature step as in the gift exchange: a false result replaces CheckSign's
                // message with the fixed signature-failure text.
                bool isTrue = CrmPubUtils.CheckSign(para ,  Html5para.timestamp, Html5para.sign, out reqErrMsg);
                if (isTrue == false)
                {
                    reqErrMsg = "签名失败";
                }
            }
            if (reqErrMsg.Length == 0)
            {
                // brandId must be positive, so 0, which is also what a missing brandId member
                // gives for a numeric default, and any negative value get the trademark ID
                // message.
                if (para.brandId <= 0)
                {
                    reqErrMsg = "非法请求：缺少必要参数 商标ID";
                }
            }
            //处理
            if (reqErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // The validated payload and the envelope both go to WeChatBrandProc, which assigns
            // retInf through out.
            WeChatBrandProc.WeChatGetBrandDetail(out retInf, para,Html5para);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }

        /// <summary>
        /// 提交品牌关注
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitBrandAttention(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retInf = new CrmAppInterface();
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetBrandDetail para = null;
            if (Html5para != null && Html5para.data != null)
            {
                // The WeChatGetBrandDetail payload type is reused here, so the same brandId field
                // names the brand whose attention is being submitted.
                para = JsonConvert.DeserializeObject<WeChatGetBrandDetail>(Html5para.data.ToString());
            }
            if (reqErrMsg.Length == 0 && para == null)
            {
                reqErrMsg = "非法请求：缺少必要参数data";
            }
            //签名校验
            if (reqErrMsg.Length == 0)
            {
                bool isTrue = CrmPubUtils.CheckSign(para, Html5para.timestamp, Html5para.sign, out reqErrMsg);
                if (isTrue == false)
                {
                    reqErrMsg = "签名失败";
                }
            }
            if (reqErrMsg.Length == 0)
            {
                // The brand ID rule matches the brand detail handler: only values above 0 reach
                // the Proc.
                if (para.brandId <= 0)
                {
                    reqErrMsg = "非法请求：缺少必要参数 商标ID";
                }
            }
            //处理
            if (reqErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // The follow request is handed to WeChatBrandProc together with the envelope; the
            // result shape is the same CrmAppInterface as the read handlers.
            WeChatBrandProc.WeChatSubmitBrandAttention(out retInf, para, Html5para);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取一级品牌分类列表
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetCategoryBrand(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retInf = new CrmAppInterface();
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            // The first-level category list needs no typed payload, so the parsed envelope,
            // possibly null, is the only input.
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            //处理
            if (reqErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // WeChatCategoryProc assigns retInf from the envelope alone; serialization follows the
            // same one-line form.
            WeChatCategoryProc.WeChatGetCategoryBrand(out retInf, Html5para);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取二级品牌分类列表
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetLittleCategory(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retInf = new CrmAppInterface();
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetLittleCategory para = null;
            if (Html5para != null && Html5para.data != null)
            {
                // The data member is parsed as a WeChatGetLittleCategory payload, whose categoryId
                // selects the parent category for the second-level list.
                para = JsonConvert.DeserializeObject<WeChatGetLittleCategory>(Html5para.data.ToString());
            }
            if (reqErrMsg.Length == 0 && para == null)
            {
                reqErrMsg = "非法请求：缺少必要参数data";
            }
            //签名校验
            if (reqErrMsg.Length == 0)
            {
                bool isTrue = CrmPubUtils.CheckSign(para, Html5para.timestamp, Html5para.sign, out reqErrMsg);
                if (isTrue == false)
                {
                    reqErrMsg = "签名失败";
                }
            }
            if (reqErrMsg.Length == 0)
            {
                // categoryId must be above 0; a value of 0 or below yields the category ID message
                // after the signature has already passed.
                if (para.categoryId <= 0)
                {
                    reqErrMsg = "非法请求：缺少必要参数 分类ID";
                }
            }
            //处理
            if (reqErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // WeChatCategoryProc receives the checked categoryId inside para and the envelope, and
            // assigns retInf through out.
            WeChatCategoryProc.WeChatGetLittleCategory(out retInf, para, Html5para);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }

         /// <summary>
        /// 获取分类列表
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetCategoryList(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retInf = new CrmAppInterface();
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetLittleCategory para = null;
            if (Html5para != null && Html5para.data != null)
            {
                // The category list shares the WeChatGetLittleCategory payload type with the
                // second-level list, so callers send the same categoryId member.
                para = JsonConvert.DeserializeObject<WeChatGetLittleCategory>(Html5para.data.ToString());
            }
            if (reqErrMsg.Length == 0 && para == null)
            {
                reqErrMsg = "非法请求：缺少必要参数data";
            }
            //签名校验
            if (reqErrMsg.Length == 0)
            {
                bool isTrue = CrmPubUtils.CheckSign(para, Html5para.timestamp, Html5para.sign, out reqErrMsg);
                if (isTrue == false)
                {
                    reqErrMsg = "签名失败";
                }
            }
            if (reqErrMsg.Length == 0)
            {
                // Same positive categoryId rule as the second-level list handler, applied only
                // after the signature step succeeded.
                if (para.categoryId <= 0)
                {
                    reqErrMsg = "非法请求：缺少必要参数 分类ID";
                }
            }
            //处理
            if (reqErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // The category list is produced by WeChatCategoryProc from the payload and the
            // envelope.
            WeChatCategoryProc.WeChatGetCategoryList(out retInf, para, Html5para);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取品牌列表
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetBrandListLetter(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retInf = new CrmAppInterface();
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            // The letter-indexed brand list takes no typed payload; the envelope goes on as
            // parsed.
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            //处理
            if (reqErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // WeChatCategoryProc builds the list from the envelope and assigns retInf through out.
            WeChatCategoryProc.WeChatGetBrandListLetter(out retInf, Html5para);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取分类品牌详情
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetCategoryBrandDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retInf = new CrmAppInterface();
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetLittleCategory para = null;
            if (Html5para != null && Html5para.data != null)
            {
                // Category brand detail reuses the WeChatGetLittleCategory payload, so its key is
                // again categoryId.
                para = JsonConvert.DeserializeObject<WeChatGetLittleCategory>(Html5para.data.ToString());
            }
            if (reqErrMsg.Length == 0 && para == null)
            {
                reqErrMsg = "非法请求：缺少必要参数data";
            }
            //签名校验
            if (reqErrMsg.Length == 0)
            {
                bool isTrue = CrmPubUtils.CheckSign(para, Html5para.timestamp, Html5para.sign, out reqErrMsg);
                if (isTrue == false)
                {
                    reqErrMsg = "签名失败";
                }
            }
            if (reqErrMsg.Length == 0)
            {
                // Only a categoryId above 0 reaches the Proc; the message text is the same as in
                // the other category handlers.
                if (para.categoryId <= 0)
                {
                    reqErrMsg = "非法请求：缺少必要参数 分类ID";
                }
            }
            //处理
            if (reqErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // The checked payload and the envelope are passed to WeChatCategoryProc for the detail
            // lookup.
            WeChatCategoryProc.WeChatGetCategoryBrandDetail(out retInf, para, Html5para);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取商户在售商品分页列表
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetBrandProductDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retInf = new CrmAppInterface();
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetBrandDetail para = null;
            if (Html5para != null && Html5para.data != null)
            {
                // The on-sale product page list reuses the WeChatGetBrandDetail payload, keyed by
                // brandId like the brand detail handler.
                para = JsonConvert.DeserializeObject<WeChatGetBrandDetail>(Html5para.data.ToString());
            }
            if (reqErrMsg.Length == 0 && para == null)
            {
                reqErrMsg = "非法请求：缺少必要参数data";
            }
            //签名校验
            if (reqErrMsg.Length == 0)
            {
                bool isTrue = CrmPubUtils.CheckSign(para, Html5para.timestamp, Html5para.sign, out reqErrMsg);
                if (isTrue == false)
                {
                    reqErrMsg = "签名失败";
                }
            }
            if (reqErrMsg.Length == 0)
            {
                // The rule is the same positive brandId check as the brand detail handler, but
                // this message calls the value a brand ID instead of a trademark ID.
                if (para.brandId <= 0)
                {
                    reqErrMsg = "非法请求：缺少必要参数 品牌ID";
                }
            }
            //处理
            if (reqErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // WeChatBrandProc assigns the product page result to retInf through out.
            WeChatBrandProc.WeChatGetBrandProductDetail(out retInf, para, Html5para);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取商户在售商品详细信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetProductDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retInf = new CrmAppInterface();
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetProductDetail para = null;
            if (Html5para != null && Html5para.data != null)
            {
                // The data member is parsed as a WeChatGetProductDetail payload, whose productId
                // picks the single product.
                para = JsonConvert.DeserializeObject<WeChatGetProductDetail>(Html5para.data.ToString());
            }
            if (reqErrMsg.Length == 0 && para == null)
            {
                reqErrMsg = "非法请求：缺少必要参数data";
            }
            //签名校验
            if (reqErrMsg.Length == 0)
            {
                bool isTrue = CrmPubUtils.CheckSign(para, Html5para.timestamp, Html5para.sign, out reqErrMsg);
                if (isTrue == false)
                {
                    reqErrMsg = "签名失败";
                }
            }
            if (reqErrMsg.Length == 0)
            {
                // productId must be above 0; with a valid signature, 0 or a negative value stops
                // the request with the product ID message.
                if (para.productId <= 0)
                {
                    reqErrMsg = "非法请求：缺少必要参数 商品ID";
                }
            }
            //处理
            if (reqErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // The product detail lookup is delegated to WeChatBrandProc with the payload and the
            // envelope.
            WeChatBrandProc.WeChatGetProductDetail(out retInf, para, Html5para);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取优质商户楼层列表
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetStoreFloorList(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retInf = new CrmAppInterface();
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            // The store floor list takes no typed payload; the envelope is forwarded as parsed.
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            //处理
            if (reqErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // WeChatStoreInfoProc builds the floor list from the envelope and assigns retInf
            // through out.
            WeChatStoreInfoProc.WeChatGetStoreFloorList(out retInf, Html5para);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }

        /// <summary>
        /// 礼品点赞
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitGiftLove(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retInf = new CrmAppInterface();
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGiftLove para = null;
            if (Html5para != null && Html5para.data != null)
            {
                // The data member is parsed as a WeChatGiftLove payload carrying giftId and
                // action.
                para = JsonConvert.DeserializeObject<WeChatGiftLove>(Html5para.data.ToString());
            }
            if (reqErrMsg.Length == 0 && para == null)
            {
                reqErrMsg = "非法请求：缺少必要参数data";
            }
            //签名校验
            if (reqErrMsg.Length == 0)
            {
                bool isTrue = CrmPubUtils.CheckSign(para, Html5para.timestamp, Html5para.sign, out reqErrMsg);
                if (isTrue == false)
                {
                    reqErrMsg = "签名失败";
                }
            }
            if (reqErrMsg.Length == 0)
            {
                // giftId is checked before action, so a request with giftId 0 and no action
                // reports only the gift ID message.
                if (para.giftId <= 0)
                {
                    reqErrMsg = "非法请求：缺少必要参数 礼品ID";
                }
            }
            if (reqErrMsg.Length == 0)
            {
                // Both a null action and "" are rejected; any non-empty string, including " ",
                // passes, since only Length is checked here.
                if (para.action == null || para.action.Length <= 0)
                {
                    reqErrMsg = "非法请求：缺少必要参数 操作状态";
                }
            }
            //处理
            if (reqErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // WeChatGiftLoveProc receives the checked payload and the envelope and assigns retInf
            // through out.
            WeChatGiftLoveProc.WeChatSubmitGiftLove(out retInf, para, Html5para);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取我的品牌关注列表
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetBrandAttention(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retInf = new CrmAppInterface();
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            // Reading the user's own brand attention list takes no typed payload, so the envelope
            // is the only input.
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            //处理
            if (reqErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // WeChatBrandProc builds the attention list from the envelope alone.
            WeChatBrandProc.WeChatGetBrandAttention(out retInf, Html5para);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取我的礼品点赞列表
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetGiftLove(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retInf = new CrmAppInterface();
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            // The gift like list likewise reads no typed payload and forwards the parsed envelope.
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            //处理
            if (reqErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // WeChatGiftLoveProc assigns the list to retInf through out.
            WeChatGiftLoveProc.WeChatGetGiftLove(out retInf, Html5para);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }

        /// <summary>
        /// 兑换码列表
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetCouponByCentRule(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retInf = new CrmAppInterface();
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            // The coupon-by-points rule list takes no typed payload; the envelope goes straight
            // on.
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            //处理
            if (reqErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // WeChatCouponByCentProc builds the rule list from the envelope and assigns retInf
            // through out.
            WeChatCouponByCentProc.WeChatGetCouponByCentRule(out retInf, Html5para);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }

        /// <summary>
        /// 兑换码兑换
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitCouponByCent(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retInf = new CrmAppInterface();
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatSubmitCouponByCentCon para = null;
            if (Html5para != null && Html5para.data != null)
            {
                // The data member is parsed as a WeChatSubmitCouponByCentCon payload whose itemSub
                // list holds the rules to exchange.
                para = JsonConvert.DeserializeObject<WeChatSubmitCouponByCentCon>(Html5para.data.ToString());
            }
            if (reqErrMsg.Length == 0 && para == null)
            {
                reqErrMsg = "非法请求：缺少必要参数data";
            }
            //签名校验
            if (reqErrMsg.Length == 0)
            {
                // On a false result this handler returns the signature-failure JSON at once
                // instead of setting reqErrMsg and falling through, but the caller sees the same
                // paraErr code and message either way.
                bool isTrue = CrmPubUtils.CheckSign(para, Html5para.timestamp, Html5para.sign, out reqErrMsg);
                if (isTrue == false)
                {
                    reqErrMsg = "签名失败";
                    respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                    return;
                }
            }
            if (reqErrMsg.Length == 0)
            {
                // A null itemSub and an empty one are both rejected, so the loop below always has
                // at least one item.
                if (para.itemSub == null || para.itemSub.Count <= 0)
                {
                    reqErrMsg = "非法请求：缺少必要参数 兑换列表";
                }
            }
            if (reqErrMsg.Length == 0)
            {
                // Items are checked in list order and the loop breaks at the first bad one, billId
                // before point within each item. Example: [{billId 3, point 100}, {billId 0, point
                // 0}] reports the rule ID message for the second item; the zero point is not
                // reported.
                int i = 0;
                for (i = 0; i < para.itemSub.Count; i++)
                {
                    if (para.itemSub[i].billId <= 0)
                    {
                        reqErrMsg = "非法请求：缺少必要参数 规则ID";
                        break;
                    }
                    // Each item must carry a positive point amount; whether the member holds
                    // enough points is not checked here.
                    if (para.itemSub[i].point <= 0)
                    {
                        reqErrMsg = "非法请求：缺少必要参数 兑换积分";
                        break;
                    }
                }
            }
            //处理
            if (reqErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // The whole validated list is handed to WeChatCouponByCentProc with the envelope in
            // one call, and that call assigns retInf through out.
            WeChatCouponByCentProc.WeChatSubmitCouponByCent(out retInf, para, Html5para);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }

        /// <summary>
        /// 兑换记录
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetCentExchangeRecord(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retInf = new CrmAppInterface();
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            // The points exchange record takes no typed payload; the envelope is forwarded as
            // parsed.
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            //处理
            if (reqErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // WeChatCentExchangeRecordProc builds the record list from the envelope and assigns
            // retInf through out.
            WeChatCentExchangeRecordProc.WeChatGetCentExchangeRecord(out retInf, Html5para);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }

        /// <summary>
        /// 积分 礼品兑换记录
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetGiftExchangeRecord(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retInf = new CrmAppInterface();
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            // The gift exchange record also reads no typed payload.
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            //处理
            if (reqErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // The same WeChatCentExchangeRecordProc class serves this record through a separate
            // method.
            WeChatCentExchangeRecordProc.WeChatGetGiftExchangeRecord(out retInf, Html5para);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }

         /// <summary>
        /// 获取投诉纪录
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetComplaintRecord(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface retInf = new CrmAppInterface();
            string reqErrMsg = string.Empty;
            //参数检查
            if (reqJsonStr == null || (reqJsonStr.Length == 0))
            {
                reqErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            AppHtml5Interface Html5para = new AppHtml5Interface();
            Html5para = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // This handler parses a WeChatGetComplaintRecord_P payload when data is present but
            // runs no signature or field checks on it, so para can still be null at the Proc call.
            WeChatGetComplaintRecord_P para = null;
            if (Html5para != null && Html5para.data != null)
            {
                para = JsonConvert.DeserializeObject<WeChatGetComplaintRecord_P>(Html5para.data.ToString());
            }
            //处理
            if (reqErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)CrmAppServerPlatform.OperateResultType.paraErr, reqErrMsg);
                return;
            }
            // WeChatComplaintsProc receives para, which may be null, and the envelope, and assigns
            // retInf through out.
            WeChatComplaintsProc.WeChatGetComplaintRecord(out retInf, para, Html5para);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(retInf).Replace("\r\n", "");
        }
    }
}
