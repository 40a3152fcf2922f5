/*
 * Handles WeChat page requests for plates, member cards, lottery, sharing, coupon QR codes and
 * gift-card purchase, turning a request JSON string into a response JSON string returned through
 * an out parameter. Most handlers follow the same path: reject empty input, parse the
 * AppHtml5Interface envelope, parse its data member into a typed condition object, verify the
 * signature over that object, check the fields the call needs, then pass everything to a static
 * processor that fills a CrmAppInterface, which is serialized as the reply. Validation messages
 * pile up in one retError string, and each later check runs only while it is still empty, so the
 * first failure is the one reported. A few handlers parse only the envelope and call their
 * processor without signature or field checks. The methods share no fields, so each call is
 * self-contained.
 */
using BravaLia.Crm.AppServer;
using System;
using System.Web;
using System.Web.Services;
using Newtonsoft.Json;

namespace CrmAppServerWeb
{
    public partial class WeChatInterface : IHttpHandler
    {
        /// <remarks>微信版：手机设置-删除在线车牌</remarks>
        /// <reqJsonStr>请求Json</reqJsonStr>
        /// <respJsonStr>返回Json</respJsonStr>
        private void WeChatServerDeleteMyCarNumber(string reqJsonStr, out string respJsonStr)
        {
            // The out parameter is assigned at the start so that every return path leaves it set.
            // respPara is only a placeholder until the processor's out argument replaces it.
            respJsonStr = string.Empty;
            CrmAppInterface respPara = new CrmAppInterface();
            string retError = string.Empty;
            // Null or zero-length input stops here with the fail JSON. Whitespace-only text is not
            // caught and goes on to the JSON parser.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
            }
            else
            {
                //1.实例化接口请求参数
                AppHtml5Interface json_P = new AppHtml5Interface();
                // JsonConvert throws on malformed JSON, and nothing here catches it. A body that
                // is the JSON literal null yields a null json_P, which later produces the
                // missing-data message.
                json_P = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatUpdateMyCarInfo data = null;
                if (json_P != null && json_P.data != null)
                {
                    // The envelope's data member is turned back into text with ToString and parsed
                    // a second time into the typed car-info object.
                    data = JsonConvert.DeserializeObject<WeChatUpdateMyCarInfo>(json_P.data.ToString());
                }
                //2.检验请求参数合法性
                if (retError.Length == 0 && data == null) { retError = "非法请求：缺少必要参数data"; }
                // The signature is checked only when data exists, because CheckSign is given the
                // typed data together with the envelope's timestamp and sign.
                if (retError.Length == 0)
                {
                    bool Flag_Sign = false;
                    // When CheckSign returns false, its own out message is replaced by the fixed
                    // signature-failure text. When it returns true, whatever text it left in
                    // retError is kept, and any non-empty text still sends the request down the
                    // fail path.
                    Flag_Sign = CrmPubUtils.CheckSign(data, json_P.timestamp, json_P.sign, out retError);
                    if (!Flag_Sign)
                    {
                        retError = "签名失败";
                    }
                }
                // data.carNumber can be read here only because an empty retError means data is not
                // null. Keep the data-null check ahead of this line when reordering the checks.
                if (retError.Length == 0 && (data.carNumber == null || data.carNumber.Length == 0))
                {
                    retError = "非法请求：缺少必要参数 车牌号";
                }

                // Every validation failure, signature failure included, is reported with the same
                // result type. Only the message text tells the causes apart.
                if (retError.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
                }
                else
                {
                    // The processor receives the typed car info and the whole envelope, and builds
                    // its reply in respPara.
                    WeChatMyCarProc.WeChatDeleteMyCarNumber(out respPara, data, json_P);
                    // Replace removes only CR-LF pairs from the serialized reply, so a lone LF
                    // would stay in the output.
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respPara).Replace("\r\n", "");
                }
            }
        }
       
        //微信版：手机设置-获取积分转账开卡使用的会员卡，卡号（信息卡和储值卡）
        private void WeChatServerGetPayHYNumber(string reqJsonStr, out string respJsonStr)
        {
            // Same reply setup as the other handlers: the out string starts empty and respPara
            // waits for the processor.
            respJsonStr = string.Empty;
            CrmAppInterface respPara = new CrmAppInterface();
            string retError = string.Empty;
            // Empty input is rejected here. This is the only validation this handler performs
            // before calling its processor.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
            }
            else
            {
                //1.实例化接口请求参数
                AppHtml5Interface json_P = new AppHtml5Interface();
                // Only the envelope is parsed. There is no data object and no signature check, so
                // the parsed json_P, or null for a literal null body, goes straight to the
                // processor.
                json_P = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                //2.检验请求参数合法性
                
                if (retError.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
                }
                else
                {
                    // WeChatGetPayHYNumber builds the reply from the envelope alone.
                    WeChatMyCarProc.WeChatGetPayHYNumber(out respPara, json_P);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respPara).Replace("\r\n", "");
                }
            }
        }
        //微信版：手机设置-添加临汇卡，添加在线车牌
        private void WeChatServerSubmitPayHYNumber(string reqJsonStr, out string respJsonStr)
        {
            // The out string is set at the start so that it has a value on every path.
            respJsonStr = string.Empty;
            CrmAppInterface respPara = new CrmAppInterface();
            string retError = string.Empty;
            // Empty input fails here before any parsing.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
            }
            else
            {
                //1.实例化接口请求参数
                AppHtml5Interface json_P = new AppHtml5Interface();
                // Parsing follows the same two steps as the plate deletion handler: parse the
                // envelope, then parse its data into the car-info type.
                json_P = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatUpdateMyCarInfo data = null;
                if (json_P != null && json_P.data != null)
                {
                    // Because this handler uses the same WeChatUpdateMyCarInfo shape as plate
                    // deletion, it enforces the same car-number rule.
                    data = JsonConvert.DeserializeObject<WeChatUpdateMyCarInfo>(json_P.data.ToString());
                }
                //2.检验请求参数合法性
                if (retError.Length == 0 && data == null) { retError = "非法请求：缺少必要参数data"; }
                // Signature verification runs only after data has been found.
                if (retError.Length == 0)
                {
                    bool Flag_Sign = false;
                    // A false result replaces CheckSign's message with the fixed signature-failure
                    // text.
                    Flag_Sign = CrmPubUtils.CheckSign(data, json_P.timestamp, json_P.sign, out retError);
                    if (!Flag_Sign)
                    {
                        retError = "签名失败";
                    }
                }
                // The car number is required, and it is read only after the data-null check has
                // passed.
                if (retError.Length == 0 && (data.carNumber == null || data.carNumber.Length == 0))
                {
                    retError = "非法请求：缺少必要参数 车牌号";
                }
                // Any message set above, including a signature failure, is returned as the same
                // parameter-format result type.
                if (retError.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
                }
                else
                {
                    // The processor receives the car info and the envelope together.
                    WeChatMyCarProc.WeChatSubmitPayHYNumber(out respPara, data, json_P);
                    // The serialized reply has its CR-LF pairs removed.
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respPara).Replace("\r\n", "");
                }
            }
        }
        //微信版：礼之汇专属转盘-获取当前门店活动列表
        private void WeChatServerGetActivityByStore(string reqJsonStr, out string respJsonStr)
        {
            // The reply string starts empty so that the out parameter is always assigned.
            respJsonStr = string.Empty;
            CrmAppInterface respPara = new CrmAppInterface();
            string retError = string.Empty;
            // Empty input fails before the store condition is parsed.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
            }
            else
            {
                //1.实例化接口请求参数
                AppHtml5Interface json_P = new AppHtml5Interface();
                // A literal null body gives a null json_P, which is reported as missing data.
                json_P = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatGetActByStoreCon data = null;
                if (json_P != null && json_P.data != null)
                {
                    // The data member is parsed again into the store condition type.
                    data = JsonConvert.DeserializeObject<WeChatGetActByStoreCon>(json_P.data.ToString());
                }
                //2.检验请求参数合法性
                if (retError.Length == 0 && data == null) { retError = "非法请求：缺少必要参数data"; }
                // The signature covers the store condition object.
                if (retError.Length == 0)
                {
                    bool Flag_Sign = false;
                    // A false result is reported with the fixed signature-failure text.
                    Flag_Sign = CrmPubUtils.CheckSign(data, json_P.timestamp, json_P.sign, out retError);
                    if (!Flag_Sign)
                    {
                        retError = "签名失败";
                    }
                }
                // Only negative store ids are rejected. For example, -1 fails while 0 and 5 both
                // pass, so 0 counts as a present id.
                if (retError.Length == 0 && data.storeId < 0)
                {
                    retError = "非法请求：缺少必要参数 门店id";
                }
                // All failures share one result type.
                if (retError.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
                }
                else
                {
                    // The lottery processor looks up activities using the store condition and the
                    // envelope.
                    WeChatLotteryProc.WeChatGetActivityByStore(out respPara, data, json_P);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respPara).Replace("\r\n", "");
                }
            }
        }
        //微信端2.0支付方式界面：开卡充值或办会员判断
        private void WeChatServerGetIsVipInfo(string reqJsonStr, out string respJsonStr)
        {
            // The out string is set at the start.
            respJsonStr = string.Empty;
            CrmAppInterface respPara = new CrmAppInterface();
            string retError = string.Empty;
            // Empty input is the only condition that this handler rejects.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
            }
            else
            {
                //1.实例化接口请求参数
                AppHtml5Interface json_P = new AppHtml5Interface();
                // Only the envelope is parsed. No data object or signature is checked before
                // WeChatGetIsVipInfo receives it.
                json_P = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                
                //2.检验请求参数合法性
                
                if (retError.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
                }
                else
                {
                    // The processor decides between a card top-up and a new membership from the
                    // envelope alone.
                    WeChatVipInfoProc.WeChatGetIsVipInfo(out respPara, json_P);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respPara).Replace("\r\n", "");
                }
            }
        }
        //微信端1.0支付方式界面：开卡充值或办会员判断
        private void WeChatServerCheckWeChatVipInfo(string reqJsonStr, out string respJsonStr)
        {
            // The reply starts empty so that the out parameter has a value on every path.
            respJsonStr = string.Empty;
            CrmAppInterface respPara = new CrmAppInterface();
            string retError = string.Empty;
            // Empty input fails before parsing.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
            }
            else
            {
                //1.实例化接口请求参数
                AppHtml5Interface json_P = new AppHtml5Interface();
                // A malformed body throws from JsonConvert and is not caught in this method.
                json_P = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatCheckWeChatVipInfo_P data = null;
                if (json_P != null && json_P.data != null)
                {
                    // The data member is parsed into the vip-check condition type.
                    data = JsonConvert.DeserializeObject<WeChatCheckWeChatVipInfo_P>(json_P.data.ToString());
                }
                //2.检验请求参数合法性
                if (retError.Length == 0 && data == null) { retError = "非法请求：缺少必要参数data"; }
                // The signature is checked against the parsed condition object.
                if (retError.Length == 0)
                {
                    bool Flag_Sign = false;
                    // Whatever CheckSign reports, a false result ends with the fixed
                    // signature-failure text.
                    Flag_Sign = CrmPubUtils.CheckSign(data, json_P.timestamp, json_P.sign, out retError);
                    if (!Flag_Sign)
                    {
                        retError = "签名失败";
                    }
                }
                // Either identifier is enough. An empty openid with a unionid of x passes, and
                // only both being null or empty fails. Whitespace counts as present, because
                // IsNullOrEmpty does not trim.
                if (retError.Length == 0 && (string.IsNullOrEmpty(data.openid)&& string.IsNullOrEmpty(data.unionid)))
                {
                    retError = "非法请求：缺少必要参数 openid或unionid";
                }

                // A failure is returned as the parameter-format result type.
                if (retError.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
                }
                else
                {
                    // The processor receives the condition object and the envelope.
                    WeChatVipInfoProc.WeChatCheckWeChatVipInfo(out respPara, data, json_P);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respPara).Replace("\r\n", "");
                }
            }
        }
        //微信端购卡界面：开卡充值或办会员判断
        private void WeChatServerCheckWeChatVipInfoMC(string reqJsonStr, out string respJsonStr)
        {
            // The out string is initialized first.
            respJsonStr = string.Empty;
            CrmAppInterface respPara = new CrmAppInterface();
            string retError = string.Empty;
            // Empty input is rejected here.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
            }
            else
            {
                //1.实例化接口请求参数
                AppHtml5Interface json_P = new AppHtml5Interface();
                // The request is parsed the same way as in the 1.0 vip check.
                json_P = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatCheckWeChatVipInfo_P data = null;
                if (json_P != null && json_P.data != null)
                {
                    // The condition type is the same as in the 1.0 check, so both accept the same
                    // request body.
                    data = JsonConvert.DeserializeObject<WeChatCheckWeChatVipInfo_P>(json_P.data.ToString());
                }
                //2.检验请求参数合法性
                if (retError.Length == 0 && data == null) { retError = "非法请求：缺少必要参数data"; }
                // The signature check runs only when data is present.
                if (retError.Length == 0)
                {
                    bool Flag_Sign = false;
                    // A false result is replaced with the fixed signature-failure text.
                    Flag_Sign = CrmPubUtils.CheckSign(data, json_P.timestamp, json_P.sign, out retError);
                    if (!Flag_Sign)
                    {
                        retError = "签名失败";
                    }
                }
                // The same openid-or-unionid rule as the 1.0 check applies. The two handlers
                // differ only in which processor method they call.
                if (retError.Length == 0 && (string.IsNullOrEmpty(data.openid) && string.IsNullOrEmpty(data.unionid)))
                {
                    retError = "非法请求：缺少必要参数 openid或unionid";
                }

                // All failures use one result type.
                if (retError.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
                }
                else
                {
                    // WeChatCheckWeChatVipInfoMC is called with the same condition object and
                    // envelope.
                    WeChatVipInfoProc.WeChatCheckWeChatVipInfoMC(out respPara, data, json_P);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respPara).Replace("\r\n", "");
                }
            }
        }
        //微信分享界面：获取如何获取界面信息
        private void WeChatServerGetShareInformation(string reqJsonStr, out string respJsonStr)
        {
            // The reply starts empty.
            respJsonStr = string.Empty;
            CrmAppInterface respPara = new CrmAppInterface();
            string retError = string.Empty;
            // Empty input fails before the share condition is parsed.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
            }
            else
            {
                //1.实例化接口请求参数
                AppHtml5Interface json_P = new AppHtml5Interface();
                // A literal null body leads to the missing-data message.
                json_P = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatShareCon data = null;
                if (json_P != null && json_P.data != null)
                {
                    // The data member is parsed into the share condition type.
                    data = JsonConvert.DeserializeObject<WeChatShareCon>(json_P.data.ToString());
                }
                //2.检验请求参数合法性
                if (retError.Length == 0 && data == null) { retError = "非法请求：缺少必要参数data"; }
                // The signature is checked over the share condition.
                if (retError.Length == 0)
                {
                    bool Flag_Sign = false;
                    // A false result ends with the fixed signature-failure text.
                    Flag_Sign = CrmPubUtils.CheckSign(data, json_P.timestamp, json_P.sign, out retError);
                    if (!Flag_Sign)
                    {
                        retError = "签名失败";
                    }
                }
                // shareId and billId only have to be non-negative, so 0 passes for both and -1
                // fails.
                if (retError.Length == 0 && data.shareId < 0)
                {
                    retError = "非法请求：缺少必要参数 分享id";
                }
                if (retError.Length == 0 && data.billId < 0)
                {
                    retError = "非法请求：缺少必要参数 记录编号";
                }
                // The extra rules for each share type are guarded by data not being null rather
                // than by retError. Each inner check still tests retError, so the first message
                // stays. Example: shareId 3 with giftGroupFlag 2 and giftGroupId -1 fails on the
                // gift id, while giftGroupFlag 1 skips the gift-id check.
                if (data != null && data.shareId == 3)
                {
                    if (retError.Length == 0 && data.giftGroupFlag < 0)
                    {
                        retError = "非法请求：缺少必要参数 礼包标记";
                    }
                    // A gift id is needed only when the flag is exactly 2. Other non-negative
                    // flags pass without one.
                    if (data.giftGroupFlag == 2)
                    {
                        if (retError.Length == 0 && data.giftGroupId < 0)
                        {
                            retError = "非法请求：缺少必要参数 礼包id";
                        }
                    }
                }
                // shareId 4 needs couponId, ruleId and storeId to be non-negative, checked in that
                // order, so the first negative one names the error. Other share ids, such as 1,
                // need only shareId and billId.
                if (data != null && data.shareId == 4)
                {
                    if (retError.Length == 0 && data.couponId < 0)
                    {
                        retError = "非法请求：缺少必要参数 优惠券id";
                    }
                    if (retError.Length == 0 && data.ruleId < 0)
                    {
                        retError = "非法请求：缺少必要参数 规则id";
                    }
                    if (retError.Length == 0 && data.storeId < 0)
                    {
                        retError = "非法请求：缺少必要参数 门店id";
                    }
                }
                // Any of the messages above is returned with the same result type.
                if (retError.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
                }
                else
                {
                    // The share processor builds the page data from the condition object and the
                    // envelope.
                    WeChatShareProc.WeChatGetShareInformation(out respPara, data, json_P);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respPara).Replace("\r\n", "");
                }
            }
        }

        //微信端购卡界面：获取轮播图片和规则描述
        private void WeChatServerGetSaleGameImg(string reqJsonStr, out string respJsonStr)
        {
            // The out string is set first.
            respJsonStr = string.Empty;
            CrmAppInterface respPara = new CrmAppInterface();
            string retError = string.Empty;
            // Empty input is the only rejection here.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
            }
            else
            {
                //1.实例化接口请求参数
                AppHtml5Interface json_P = new AppHtml5Interface();
                // Only the envelope is parsed. No signature or field checks precede the processor
                // call.
                json_P = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

                //2.检验请求参数合法性

                if (retError.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
                }
                else
                {
                    // Carousel images and rule text come from WeChatSellGameProc, using the
                    // envelope alone.
                    WeChatSellGameProc.WeChatGetSaleGameImg(out respPara, json_P);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respPara).Replace("\r\n", "");
                }
            }
        }
        //微信端购卡界面：获取兑换券兑卡简述
        private void WeChatServerGetCenChangeBrief(string reqJsonStr, out string respJsonStr)
        {
            // The reply starts empty.
            respJsonStr = string.Empty;
            CrmAppInterface respPara = new CrmAppInterface();
            string retError = string.Empty;
            // Empty input is the only check this handler makes.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
            }
            else
            {
                //1.实例化接口请求参数
                AppHtml5Interface json_P = new AppHtml5Interface();
                // The envelope is passed on without a data object or a signature check.
                json_P = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

                //2.检验请求参数合法性

                if (retError.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
                }
                else
                {
                    // WeChatCouponByCentProc builds the brief from the envelope alone.
                    WeChatCouponByCentProc.WeChatGetCenChangeBrief(out respPara, json_P);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respPara).Replace("\r\n", "");
                }
            }
        }
        //微信端购卡界面：获取粉丝信息
        private void WeChatServerGetFansInfo(string reqJsonStr, out string respJsonStr)
        {
            // The out string is initialized first.
            respJsonStr = string.Empty;
            CrmAppInterface respPara = new CrmAppInterface();
            string retError = string.Empty;
            // Empty input fails before parsing.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
            }
            else
            {
                //1.实例化接口请求参数
                AppHtml5Interface json_P = new AppHtml5Interface();
                // A literal null body leads to the missing-data message.
                json_P = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatGetFansInfoamtionCon data = null;
                if (json_P != null && json_P.data != null)
                {
                    // The data member is parsed into the fans condition type.
                    data = JsonConvert.DeserializeObject<WeChatGetFansInfoamtionCon>(json_P.data.ToString());
                }
                //2.检验请求参数合法性
                if (retError.Length == 0 && data == null) { retError = "非法请求：缺少必要参数data"; }
                // The signature is checked over the fans condition.
                if (retError.Length == 0)
                {
                    bool Flag_Sign = false;
                    // A false result is replaced by the fixed signature-failure text.
                    Flag_Sign = CrmPubUtils.CheckSign(data, json_P.timestamp, json_P.sign, out retError);
                    if (!Flag_Sign)
                    {
                        retError = "签名失败";
                    }
                }
                // A null or empty fansCode is rejected. A string of spaces passes, because only
                // the length is tested.
                if (retError.Length == 0 && (data.fansCode == null || data.fansCode.Length == 0))
                {
                    retError = "非法请求：缺少必要参数 粉丝号";
                }

                // All failures share one result type.
                if (retError.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
                }
                else
                {
                    // The member processor looks up fan details from the condition object and the
                    // envelope.
                    WeChatVipInfoProc.WeChatGetFansInfo(out respPara, data, json_P);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respPara).Replace("\r\n", "");
                }
            }
        }
        //微信端兑换券二维码：获取兑换券二维码图片
        private void WeChatServerGetCodeCouponQrCode(string reqJsonStr, out string respJsonStr)
        {
            // The reply starts empty.
            respJsonStr = string.Empty;
            CrmAppInterface respPara = new CrmAppInterface();
            string retError = string.Empty;
            // Empty input is rejected before parsing.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
            }
            else
            {
                //1.实例化接口请求参数
                AppHtml5Interface json_P = new AppHtml5Interface();
                // JsonConvert throws on malformed text, and the exception is not caught here.
                json_P = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatGetCodeCouponQrCodeCon data = null;
                if (json_P != null && json_P.data != null)
                {
                    // The data member is parsed into the coupon QR condition type.
                    data = JsonConvert.DeserializeObject<WeChatGetCodeCouponQrCodeCon>(json_P.data.ToString());
                }
                //2.检验请求参数合法性
                if (retError.Length == 0 && data == null) { retError = "非法请求：缺少必要参数data"; }
                // The signature is checked against the coupon condition.
                if (retError.Length == 0)
                {
                    bool Flag_Sign = false;
                    // A false result ends with the fixed signature-failure text.
                    Flag_Sign = CrmPubUtils.CheckSign(data, json_P.timestamp, json_P.sign, out retError);
                    if (!Flag_Sign)
                    {
                        retError = "签名失败";
                    }
                }
                // The coupon code must be non-empty, and it is read only after the data-null check
                // has passed.
                if (retError.Length == 0 && (data.code == null || data.code.Length == 0))
                {
                    retError = "非法请求：缺少必要参数 券号";
                }

                // A failure is reported with the shared result type.
                if (retError.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
                }
                else
                {
                    // The coupon processor produces the QR image data for the given code.
                    WeChatCodeCouponProc.WeChatGetCodeCouponQrCode(out respPara, data, json_P);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respPara).Replace("\r\n", "");
                }
            }
        }
        //微信端兑换券二维码：获赠会员二维码图片
        private void WeChatServerGetCodeCouponGiftQrCode(string reqJsonStr, out string respJsonStr)
        {
            // The out string is initialized first.
            respJsonStr = string.Empty;
            CrmAppInterface respPara = new CrmAppInterface();
            string retError = string.Empty;
            // Empty input fails here.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
            }
            else
            {
                //1.实例化接口请求参数
                AppHtml5Interface json_P = new AppHtml5Interface();
                // The request parses exactly as in the coupon QR handler above.
                json_P = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatGetCodeCouponQrCodeCon data = null;
                if (json_P != null && json_P.data != null)
                {
                    // The same condition type is used, so both QR handlers accept the same body.
                    data = JsonConvert.DeserializeObject<WeChatGetCodeCouponQrCodeCon>(json_P.data.ToString());
                }
                //2.检验请求参数合法性
                if (retError.Length == 0 && data == null) { retError = "非法请求：缺少必要参数data"; }
                // The signature check runs only when data is present.
                if (retError.Length == 0)
                {
                    bool Flag_Sign = false;
                    // A false result is replaced with the fixed signature-failure text.
                    Flag_Sign = CrmPubUtils.CheckSign(data, json_P.timestamp, json_P.sign, out retError);
                    if (!Flag_Sign)
                    {
                        retError = "签名失败";
                    }
                }
                // The same code requirement applies as in the coupon QR handler. The two handlers
                // differ only in the processor method they call.
                if (retError.Length == 0 && (data.code == null || data.code.Length == 0))
                {
                    retError = "非法请求：缺少必要参数 券号";
                }

                // All failures use one result type.
                if (retError.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
                }
                else
                {
                    // The gift QR variant is built by WeChatGetCodeCouponGiftQrCode.
                    WeChatCodeCouponProc.WeChatGetCodeCouponGiftQrCode(out respPara, data, json_P);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respPara).Replace("\r\n", "");
                }
            }
        }
        //微信端购卡提交界面：验证储值卡是否是新的
        private void WeChatServerCentPayPswVerify(string reqJsonStr, out string respJsonStr)
        {
            // The reply starts empty.
            respJsonStr = string.Empty;
            CrmAppInterface respPara = new CrmAppInterface();
            string retError = string.Empty;
            // Empty input is rejected before parsing.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
            }
            else
            {
                //1.实例化接口请求参数
                AppHtml5Interface json_P = new AppHtml5Interface();
                // A literal null body ends as the missing-data message.
                json_P = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatGiftCardPayPswCon data = null;
                if (json_P != null && json_P.data != null)
                {
                    // The data member is parsed into the gift-card password condition, which
                    // carries the password and a card list.
                    data = JsonConvert.DeserializeObject<WeChatGiftCardPayPswCon>(json_P.data.ToString());
                }
                //2.检验请求参数合法性
                if (retError.Length == 0 && data == null) { retError = "非法请求：缺少必要参数data"; }
                // The signature is checked over the password condition.
                if (retError.Length == 0)
                {
                    bool Flag_Sign = false;
                    // A false result is replaced with the fixed signature-failure text.
                    Flag_Sign = CrmPubUtils.CheckSign(data, json_P.timestamp, json_P.sign, out retError);
                    if (!Flag_Sign)
                    {
                        retError = "签名失败";
                    }
                }
                // An empty or null password is rejected only while no earlier message is set.
                if (retError.Length == 0 && (data.psw == null || data.psw.Length == 0))
                {
                    retError = "非法请求：缺少必要参数 密码";
                }
                // This check tests only that data is not null, not retError, so a missing or empty
                // card list replaces any earlier message. Example: an empty password and an empty
                // list report the card-list message. When data is null, this check is skipped and
                // the missing-data message stays.
                if (data != null && (data.item == null||data.item.Count<=0))
                {
                    retError = "非法请求：缺少必要参数 卡列表";
                }

                // Any message set above is returned with the shared result type.
                if (retError.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
                }
                else
                {
                    // The gift-card processor verifies the password against the listed cards.
                    WeChatBuyGiftCardProc.WeChatCentPayPswVerify(out respPara, data, json_P);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respPara).Replace("\r\n", "");
                }
            }
        }
        //微信端购卡提交界面：提交购卡失败情况
        private void WeChatServerSubmitBuyGiftCardFail(string reqJsonStr, out string respJsonStr)
        {
            // The out string is initialized first.
            respJsonStr = string.Empty;
            CrmAppInterface respPara = new CrmAppInterface();
            string retError = string.Empty;
            // Empty input fails before parsing.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
            }
            else
            {
                //1.实例化接口请求参数
                AppHtml5Interface json_P = new AppHtml5Interface();
                // A malformed body throws from JsonConvert and is not caught here.
                json_P = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatPayReturnConditon data = null;
                if (json_P != null && json_P.data != null)
                {
                    // The data member is parsed into the payment-return condition type.
                    data = JsonConvert.DeserializeObject<WeChatPayReturnConditon>(json_P.data.ToString());
                }
                //2.检验请求参数合法性
                if (retError.Length == 0 && data == null) { retError = "非法请求：缺少必要参数data"; }
                // The signature is checked against the payment-return condition.
                if (retError.Length == 0)
                {
                    bool Flag_Sign = false;
                    // A false result ends with the fixed signature-failure text.
                    Flag_Sign = CrmPubUtils.CheckSign(data, json_P.timestamp, json_P.sign, out retError);
                    if (!Flag_Sign)
                    {
                        retError = "签名失败";
                    }
                }
                // The coupon code must be non-empty before the failure can be recorded.
                if (retError.Length == 0 && (data.code == null || data.code.Length == 0))
                {
                    retError = "非法请求：缺少必要参数 券编码";
                }

                // All failures share one result type.
                if (retError.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
                }
                else
                {
                    // The gift-card processor records the failed purchase from the condition
                    // object and the envelope.
                    WeChatBuyGiftCardProc.WeChatSubmitBuyGiftCardFail(out respPara, data, json_P);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respPara).Replace("\r\n", "");
                }
            }
        }
        //微信端购卡提交界面：获取交易记录
        private void WeChatServerGetBuyGiftCardRecords(string reqJsonStr, out string respJsonStr)
        {
            // The reply starts empty.
            respJsonStr = string.Empty;
            CrmAppInterface respPara = new CrmAppInterface();
            string retError = string.Empty;
            // json_P starts as an empty envelope and is replaced only for non-empty input. Unlike
            // the other handlers, null or empty input reaches the processor with this default
            // envelope instead of producing a fail reply.
            AppHtml5Interface json_P = new AppHtml5Interface();
            if (!string.IsNullOrEmpty(reqJsonStr))
            {
                // A body that is the JSON literal null replaces the default with null, and that
                // null is what gets passed on.
                json_P = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            }
            //2.检验请求参数合法性

            if (retError.Length > 0)
            {
                respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
            }
            else
            {
                // The purchase records are built from the envelope alone, with no signature check.
                WeChatBuyGiftCardProc.WeChatGetBuyGiftCardRecords(out respPara, json_P);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respPara).Replace("\r\n", "");
            }
        }
        //微信端购卡提交界面：获取购卡成功规则
        private void WeChatServerGetActivityGiftCardRule(string reqJsonStr, out string respJsonStr)
        {
            // The out string is initialized first.
            respJsonStr = string.Empty;
            CrmAppInterface respPara = new CrmAppInterface();
            string retError = string.Empty;
            // Empty input is rejected here, unlike in the records handler above.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                retError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
            }
            else
            {
                //1.实例化接口请求参数
                AppHtml5Interface json_P = new AppHtml5Interface();
                // A literal null body leads to the missing-data message.
                json_P = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatBillDetailCondition data = null;
                if (json_P != null && json_P.data != null)
                {
                    // The data member is parsed into the bill-detail condition type.
                    data = JsonConvert.DeserializeObject<WeChatBillDetailCondition>(json_P.data.ToString());
                }
                //2.检验请求参数合法性
                if (retError.Length == 0 && data == null) { retError = "非法请求：缺少必要参数data"; }
                // The signature is checked over the bill condition.
                if (retError.Length == 0)
                {
                    bool Flag_Sign = false;
                    // A false result is replaced with the fixed signature-failure text.
                    Flag_Sign = CrmPubUtils.CheckSign(data, json_P.timestamp, json_P.sign, out retError);
                    if (!Flag_Sign)
                    {
                        retError = "签名失败";
                    }
                }
                // The bill id must be positive, so 0 fails here, even though a billId of 0 is
                // accepted by the share handler.
                if (retError.Length == 0 && data.billId <= 0)
                {
                    retError = "非法请求：缺少必要参数 订单号";
                }
               
                // A failure is returned with the shared result type.
                if (retError.Length > 0)
                {
                    respJsonStr = SpellFailJson((int)APP_ReturnInter_ResultType.请求参数Json格式不合规范, retError);
                }
                else
                {
                    // This processor takes the envelope before the condition object, the reverse
                    // of the other handlers' argument order.
                    WeChatBuyGiftCardProc.WeChatGetActivityGiftCardRule(out respPara, json_P, data);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respPara).Replace("\r\n", "");
                }
            }
        }
    }
}
