/*
 * Checks gift-card purchase, payment callback, transfer, bill-query, phone, payment-QR,
 * fingerprint-setting and points-for-coupon requests from the WeChat front end, then hands each
 * accepted one to a processing class. Every handler takes a JSON envelope string and parses it
 * into AppHtml5Interface. It parses the envelope's data member again into a condition type of its
 * own, checks the signature over that condition with the envelope's timestamp and sign (every
 * handler except the fingerprint one), and then runs its field checks in order. The first failed
 * check leaves its message in ErrMsg, and SpellFailJson turns that message into a
 * RequestParamError response. Otherwise WeChatBuyGiftCardProc or WeChatCouponByQuotaCentProc fills
 * a CrmAppInterface, which is serialized into a one-line JSON string in respJsonStr. The handlers
 * work only on their own locals, so no call order between them is needed.
 */
using System;
using Newtonsoft.Json;
using System.Web.SessionState;
namespace BravaLia.Crm.AppServer.Web
{
    public partial class WXHandler : System.Web.IHttpHandler
    {
        #region 微信验证码操作

        /// <summary>
        /// 购买礼品卡
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitBuyGiftCard(String reqJsonStr, out String respJsonStr)
        {
            // respJsonStr is an out parameter, so it must be assigned on every path; starting it
            // empty gives the early returns a defined value before they replace it with a fail
            // response.
            respJsonStr = string.Empty;

            CrmAppInterface Resp = new CrmAppInterface();

            // An empty ErrMsg is the "no error yet" state; each later check tests its length
            // rather than keeping a separate flag.
            string ErrMsg = string.Empty;

            // Both null and zero-length input fail before any parsing, with the generic
            // missing-parameter message. Whitespace-only text is not caught here and goes on to
            // the JSON parser.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }

            //解析请求报文的通用部分
            AppHtml5Interface app = new AppHtml5Interface();
            // Newtonsoft throws on malformed JSON, and nothing in this method catches it, so such
            // input ends the call with an exception instead of a fail response. The literal text
            // null yields a null envelope, which leaves con null and leads to the missing-data
            // message below.
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatPayGiftCardCondition con = null;

            if (app != null && app.data != null)
            {
                // The data member is turned back into text with ToString and parsed a second time,
                // so the purchase fields are read with the names and types of
                // WeChatPayGiftCardCondition rather than the envelope's.
                con = JsonConvert.DeserializeObject<WeChatPayGiftCardCondition>(app.data.ToString());
            }
            // Every later check starts with ErrMsg.Length == 0, so the first failure wins and is
            // the only message reported. That guard also short-circuits before con is dereferenced
            // when it is null.
            if (ErrMsg.Length == 0 && con == null)
            {
                ErrMsg = "非法请求：缺少必要参数data";
            }

            if (ErrMsg.Length == 0)
            {
                // CheckSign writes ErrMsg through its out argument, replacing the empty string.
                // When it returns false, the generic signature message overwrites whatever it
                // wrote. When it returns true, any non-empty text it left there still stops the
                // request at the checks below.
                bool bre = CrmPubUtils.CheckSign(con, app.timestamp, app.sign, out ErrMsg);
                if (!bre)
                {
                    ErrMsg = "签名失败";
                }
            }

            // Each numeric check is written as !(x > 0), so zero and negative values are both
            // rejected. For example, billId 12, payAmount 100 and quantity 0 pass the first two
            // checks and stop at quantity with the 购买数量 message; faceAmount and the later fields
            // are never examined.
            if (ErrMsg.Length == 0 && !(con.billId > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 规则ID";
            }
            if (ErrMsg.Length == 0 && !(con.payAmount > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 实际支付金额";
            }
            if (ErrMsg.Length == 0 && !(con.quantity > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 购买数量";
            }
            if (ErrMsg.Length == 0 && !(con.faceAmount > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 面值金额";
            }
            if (ErrMsg.Length == 0 && !(con.payAmount > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 总金额";
            }
            // The card-face choice and the card type must also be positive; these are the last
            // gates before the purchase is handed on.
            if (ErrMsg.Length == 0 && !(con.cardImgId > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 卡面选择";
            }
            if (ErrMsg.Length == 0 && !(con.cardType > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 卡类型";
            }
            // Every validation failure, a bad signature included, is reported with the same
            // RequestParamError code, so only the message text tells the causes apart.
            if (ErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }
            else
            {
                // The processor receives both the parsed condition and the whole envelope. Its out
                // argument replaces the Resp created at the top of the method, so the processor
                // alone decides the success or business-failure content.
                WeChatBuyGiftCardProc.WeChatSubmitBuyGiftCard(out Resp, con, app);
                // Resp is serialized by Json_ToShortDateString, and every CRLF pair is then
                // removed so the response is a single line. A lone LF character is not matched by
                // this Replace and stays in the output.
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(Resp).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 购买礼品卡回调
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitBuyGiftCardSucccess(String reqJsonStr, out String respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface Resp = new CrmAppInterface();

            string ErrMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }

            //解析请求报文的通用部分
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatPaySucCon con = null;

            if (app != null && app.data != null)
            {
                // The callback payload is parsed into WeChatPaySucCon. The only field this method
                // reads from it is code, which the error text calls the order number.
                con = JsonConvert.DeserializeObject<WeChatPaySucCon>(app.data.ToString());
            }
            if (ErrMsg.Length == 0 && con == null)
            {
                ErrMsg = "非法请求：缺少必要参数data";
            }

            if (ErrMsg.Length == 0)
            {
                // The callback is held to the same signature rule as the purchase request: con
                // plus the envelope's timestamp and sign must satisfy CheckSign before code is
                // even looked at.
                bool bre = CrmPubUtils.CheckSign(con, app.timestamp, app.sign, out ErrMsg);
                if (!bre)
                {
                    ErrMsg = "签名失败";
                }
            }

            // code must be non-null and at least one character long. That is the only field check,
            // so any signed payload with a code reaches the success processor; matching it to a
            // real order is left to that processor.
            if (ErrMsg.Length == 0 && !(con.code != null && con.code.Length > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 订单号";
            }
            if (ErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }
            else
            {
                // The paid-state handling happens in WeChatSubmitBuyGiftCardPaySuccess; this
                // method only gates the request and serializes the result.
                WeChatBuyGiftCardProc.WeChatSubmitBuyGiftCardPaySuccess(out Resp, con, app);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(Resp).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 转赠礼品卡包
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitTransferGiftCard(String reqJsonStr, out String respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface Resp = new CrmAppInterface();

            string ErrMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }

            //解析请求报文的通用部分
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatTransferGiftCardCondition con = null;

            if (app != null && app.data != null)
            {
                // WeChatTransferGiftCardCondition is also the type the multi-venue transfer
                // handler parses into, so a change to that type affects both handlers.
                con = JsonConvert.DeserializeObject<WeChatTransferGiftCardCondition>(app.data.ToString());
            }
            if (ErrMsg.Length == 0 && con == null)
            {
                ErrMsg = "非法请求：缺少必要参数data";
            }

            if (ErrMsg.Length == 0)
            {
                bool bre = CrmPubUtils.CheckSign(con, app.timestamp, app.sign, out ErrMsg);
                if (!bre)
                {
                    ErrMsg = "签名失败";
                }
            }

            // The giver's nickname and message are each required to have at least one character,
            // and the nickname is checked first. For example, a nickname of one character and an
            // empty message stop at the 赠送人寄语 message.
            if (ErrMsg.Length == 0 && !(con.nickName.Length>0))
            {
                ErrMsg = "非法请求：缺少必要参数 赠送人昵称";
            }
            if (ErrMsg.Length == 0 && !(con.sendMessage.Length > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 赠送人寄语";
            }

            // This card-list check runs only when cardList is present. A present but empty list is
            // rejected, while an absent list skips the check and goes on to the processor.
            if (ErrMsg.Length == 0 && con.cardList != null && !(con.cardList.Count>0))
            {
                ErrMsg = "非法请求：缺少必要参数 赠送礼品卡列表";
            }
            if (ErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }
            else
            {
                // Only after all three checks pass is WeChatSubmitTransferGiftCard called with the
                // condition and the envelope.
                WeChatBuyGiftCardProc.WeChatSubmitTransferGiftCard(out Resp,con, app);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(Resp).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 转赠多场所礼品卡包
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitTransferGiftCardMC(String reqJsonStr, out String respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface Resp = new CrmAppInterface();

            string ErrMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }

            //解析请求报文的通用部分
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatTransferGiftCardCondition con = null;

            if (app != null && app.data != null)
            {
              
                // This parses into the same condition type as the single-venue transfer, but fewer
                // of its fields are checked below.
                con = JsonConvert.DeserializeObject<WeChatTransferGiftCardCondition>(app.data.ToString());
            }
            if (ErrMsg.Length == 0 && con == null)
            {
                ErrMsg = "非法请求：缺少必要参数data";
            }

            if (ErrMsg.Length == 0)
            {
                bool bre = CrmPubUtils.CheckSign(con, app.timestamp, app.sign, out ErrMsg);
                if (!bre)
                {
                    ErrMsg = "签名失败";
                }
            }

            // Only the nickname is checked here. sendMessage and cardList are not looked at before
            // WeChatSubmitTransferGiftCardMC runs, so any rules on them rest with that processor.
            if (ErrMsg.Length == 0 && !(con.nickName.Length > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 赠送人昵称";
            }
            if (ErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }
            else
            {
                // The multi-venue processor gets the same pair of arguments as the single-venue
                // one; only the called method differs.
                WeChatBuyGiftCardProc.WeChatSubmitTransferGiftCardMC(out Resp, con, app);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(Resp).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 更改转赠礼品卡订单类型
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitChangeTransferGiftCard(String reqJsonStr, out String respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface Resp = new CrmAppInterface();

            string ErrMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }

            //解析请求报文的通用部分
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetTransferGiftCardCondition con = null;

            if (app != null && app.data != null)
            {

                // WeChatGetTransferGiftCardCondition carries seq, which the error text calls the
                // order number, and type, the order type to change to.
                con = JsonConvert.DeserializeObject<WeChatGetTransferGiftCardCondition>(app.data.ToString());
            }
            if (ErrMsg.Length == 0 && con == null)
            {
                ErrMsg = "非法请求：缺少必要参数data";
            }

            if (ErrMsg.Length == 0)
            {
                bool bre = CrmPubUtils.CheckSign(con, app.timestamp, app.sign, out ErrMsg);
                if (!bre)
                {
                    ErrMsg = "签名失败";
                }
            }
            // seq and type must both be positive, and seq is checked first. For example, seq 5
            // with type 0 fails with the 订单类型 message, while seq 0 fails on the order number
            // whatever type holds.
            if (ErrMsg.Length == 0 && !(con.seq > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 订单号";
            }

            if (ErrMsg.Length == 0 && !(con.type > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 订单类型";
            }
            if (ErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }
            else
            {
                // The type change is done by WeChatSubmitChangeTransferGiftCardType; this method
                // does not check which type values are allowed beyond their being positive.
                WeChatBuyGiftCardProc.WeChatSubmitChangeTransferGiftCardType(out Resp, con, app);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(Resp).Replace("\r\n", "");
            }
        }


        /// <summary>
        /// 礼品卡购买订单列表
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServergetGiftCardSaleBill(String reqJsonStr, out String respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface Resp = new CrmAppInterface();

            string ErrMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }

            //解析请求报文的通用部分
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGiftCardSallBillCondition con = null;

            if (app != null && app.data != null)
            {
                // The purchase-order list parses its filter into WeChatGiftCardSallBillCondition;
                // the consumption-detail handler below reuses the same type.
                con = JsonConvert.DeserializeObject<WeChatGiftCardSallBillCondition>(app.data.ToString());
            }
            if (ErrMsg.Length == 0 && con == null)
            {
                ErrMsg = "非法请求：缺少必要参数data";
            }

            if (ErrMsg.Length == 0)
            {
                bool bre = CrmPubUtils.CheckSign(con, app.timestamp, app.sign, out ErrMsg);
                if (!bre)
                {
                    ErrMsg = "签名失败";
                }
            }
            // No field checks follow the signature, so any signed condition, even one with all
            // default values, is passed to the list query.
            if (ErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }
            else
            {
                WeChatBuyGiftCardProc.WeChatgetGiftCardSaleBill(out Resp, con, app);
                // The three bill-list handlers serialize with Json_ToShortDateString2, while the
                // detail and submit handlers use Json_ToShortDateString; a new list endpoint
                // should follow the list handlers.
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString2(Resp).Replace("\r\n", "");
            }
        }
        
        /// <summary>
        /// 礼品卡消费明细
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServergetGiftCardTradeBill(String reqJsonStr, out String respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface Resp = new CrmAppInterface();

            string ErrMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }

            //解析请求报文的通用部分
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGiftCardSallBillCondition con = null;

            if (app != null && app.data != null)
            {
                // Same condition type as the purchase-order list; the two handlers differ only in
                // which processor method they call.
                con = JsonConvert.DeserializeObject<WeChatGiftCardSallBillCondition>(app.data.ToString());
            }
            if (ErrMsg.Length == 0 && con == null)
            {
                ErrMsg = "非法请求：缺少必要参数data";
            }

            if (ErrMsg.Length == 0)
            {
                bool bre = CrmPubUtils.CheckSign(con, app.timestamp, app.sign, out ErrMsg);
                if (!bre)
                {
                    ErrMsg = "签名失败";
                }
            }
            // As in the purchase-order list, a valid signature is all that is required before the
            // query runs.
            if (ErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }
            else
            {
                // WeChatgetGiftCardTradeBill builds the consumption details, and the result goes
                // through the list serializer Json_ToShortDateString2.
                WeChatBuyGiftCardProc.WeChatgetGiftCardTradeBill(out Resp, con, app);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString2(Resp).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 礼品卡转赠明细
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetGiftCardTransferBill(String reqJsonStr, out String respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface Resp = new CrmAppInterface();

            string ErrMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }

            //解析请求报文的通用部分
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGiftCardTransferCondition con = null;

            if (app != null && app.data != null)
            {
                // The transfer-record list has its own filter type,
                // WeChatGiftCardTransferCondition, which differs from the type the transfer submit
                // handlers use.
                con = JsonConvert.DeserializeObject<WeChatGiftCardTransferCondition>(app.data.ToString());
            }
            if (ErrMsg.Length == 0 && con == null)
            {
                ErrMsg = "非法请求：缺少必要参数data";
            }

            if (ErrMsg.Length == 0)
            {
                bool bre = CrmPubUtils.CheckSign(con, app.timestamp, app.sign, out ErrMsg);
                if (!bre)
                {
                    ErrMsg = "签名失败";
                }
            }
            // Only data presence and the signature are checked here; the filter values go to the
            // processor unchanged.
            if (ErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }
            else
            {
                // The result is written with the same list serializer as the other two bill lists.
                WeChatBuyGiftCardProc.WeChatgetGiftCardTransferBill(out Resp, con, app);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString2(Resp).Replace("\r\n", "");
            }
        }


        /// <summary>
        /// 礼品卡转赠记录单详情
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetGiftCardTransferBillDetail(String reqJsonStr, out String respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface Resp = new CrmAppInterface();

            string ErrMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }

            //解析请求报文的通用部分
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatBillDetailCondition con = null;

            if (app != null && app.data != null)
            {
                // WeChatBillDetailCondition is shared by the three detail handlers here; each of
                // them requires only billId.
                con = JsonConvert.DeserializeObject<WeChatBillDetailCondition>(app.data.ToString());
            }
            if (ErrMsg.Length == 0 && con == null)
            {
                ErrMsg = "非法请求：缺少必要参数data";
            }

            if (ErrMsg.Length == 0)
            {
                bool bre = CrmPubUtils.CheckSign(con, app.timestamp, app.sign, out ErrMsg);
                if (!bre)
                {
                    ErrMsg = "签名失败";
                }
            }
            // billId must be positive, so 0, which is what an absent field becomes for a numeric
            // type, is rejected with the order-number message.
            if (ErrMsg.Length == 0 && !(con.billId>0))
            {
                ErrMsg = "非法请求：缺少必要参数 订单号";
            }
            if (ErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }
            else
            {
                // The transfer-record detail comes from WeChatgetGiftCardTransferBillDetail and is
                // serialized with the non-list Json_ToShortDateString.
                WeChatBuyGiftCardProc.WeChatgetGiftCardTransferBillDetail(out Resp, con, app);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(Resp).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 领取礼品卡单详情
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetGiftCardNogetBillDetail(String reqJsonStr, out String respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface Resp = new CrmAppInterface();

            string ErrMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }

            //解析请求报文的通用部分
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatBillDetailCondition con = null;

            if (app != null && app.data != null)
            {
                // Same detail condition as the transfer-record detail; here the bill is read as
                // one waiting to be received.
                con = JsonConvert.DeserializeObject<WeChatBillDetailCondition>(app.data.ToString());
            }
            if (ErrMsg.Length == 0 && con == null)
            {
                ErrMsg = "非法请求：缺少必要参数data";
            }

            if (ErrMsg.Length == 0)
            {
                bool bre = CrmPubUtils.CheckSign(con, app.timestamp, app.sign, out ErrMsg);
                if (!bre)
                {
                    ErrMsg = "签名失败";
                }
            }
            // The same positive-billId rule applies; a negative id is rejected just as zero is.
            if (ErrMsg.Length == 0 && !(con.billId > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 订单号";
            }
            if (ErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }
            else
            {
                // WeChatgetGiftCardNogetBillDetail handles the single-venue case; the next handler
                // performs identical checks and differs only in the processor it calls.
                WeChatBuyGiftCardProc.WeChatgetGiftCardNogetBillDetail(out Resp, con, app);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(Resp).Replace("\r\n", "");
            }
        }

        /// <summary>
        /// 领取多场所礼品卡单详情
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetGiftCardNogetBillDetailMC(String reqJsonStr, out String respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface Resp = new CrmAppInterface();

            string ErrMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }

            //解析请求报文的通用部分
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatBillDetailCondition con = null;

            if (app != null && app.data != null)
            {
                // The multi-venue version takes exactly the same condition type and checks as the
                // single-venue one above.
                con = JsonConvert.DeserializeObject<WeChatBillDetailCondition>(app.data.ToString());
            }
            if (ErrMsg.Length == 0 && con == null)
            {
                ErrMsg = "非法请求：缺少必要参数data";
            }

            if (ErrMsg.Length == 0)
            {
                bool bre = CrmPubUtils.CheckSign(con, app.timestamp, app.sign, out ErrMsg);
                if (!bre)
                {
                    ErrMsg = "签名失败";
                }
            }
            if (ErrMsg.Length == 0 && !(con.billId > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 订单号";
            }
            if (ErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }
            else
            {
                // Only the processor call differs from the single-venue detail:
                // WeChatgetGiftCardNogetBillDetailMC.
                WeChatBuyGiftCardProc.WeChatgetGiftCardNogetBillDetailMC(out Resp, con, app);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(Resp).Replace("\r\n", "");
            }
        }

        //将手机号提交至后台
        private void WeChatServerSubmitPhoneForWeChat(String reqJsonStr, out String respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface Resp = new CrmAppInterface();

            string ErrMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }

            //解析请求报文的通用部分
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSendVerifyCode con = null;

            if (app != null && app.data != null)
            {
                // The phone submission reuses WeChatSendVerifyCode as its condition type; mobile
                // is the only field this method reads.
                con = JsonConvert.DeserializeObject<WeChatSendVerifyCode>(app.data.ToString());
            }
            if (ErrMsg.Length == 0 && con == null)
            {
                ErrMsg = "非法请求：缺少必要参数data";
            }

            if (ErrMsg.Length == 0)
            {
                bool bre = CrmPubUtils.CheckSign(con, app.timestamp, app.sign, out ErrMsg);
                if (!bre)
                {
                    ErrMsg = "签名失败";
                }
            }

            
            // string.IsNullOrEmpty rejects both null and "", but a mobile made only of spaces
            // passes; the number's format is not checked here.
            if (ErrMsg.Length == 0 && string.IsNullOrEmpty(con.mobile))
            {
                ErrMsg = "非法请求：缺少必要参数 手机号";
            }
            if (ErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }
            else
            {
                // Storing the number is left to WeChatSubmitPhoneForWeChat.
                WeChatBuyGiftCardProc.WeChatSubmitPhoneForWeChat(out Resp, con, app);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(Resp).Replace("\r\n", "");
            }
        }


        /// <summary>
        /// 礼品卡支付二维码
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetPayQr(String reqJsonStr, out String respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface Resp = new CrmAppInterface();

            string ErrMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }

            //解析请求报文的通用部分
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGiftCardPayPswCon con = null;

            if (app != null && app.data != null)
            {
                // WeChatGiftCardPayPswCon is shared with the refund-QR handler, but only this
                // handler requires its item list.
                con = JsonConvert.DeserializeObject<WeChatGiftCardPayPswCon>(app.data.ToString());
            }
            if (ErrMsg.Length == 0 && con == null)
            {
                ErrMsg = "非法请求：缺少必要参数data";
            }

            if (ErrMsg.Length == 0)
            {
                bool bre = CrmPubUtils.CheckSign(con, app.timestamp, app.sign, out ErrMsg);
                if (!bre)
                {
                    ErrMsg = "签名失败";
                }
            }
            // The password must be non-null and non-empty, and it is checked before the card list,
            // so a request missing both reports only the password message.
            if (ErrMsg.Length == 0 && !(con.psw!=null&&con.psw.Length>0))
            {
                ErrMsg = "非法请求：缺少必要参数 密码";
            }
            // item must exist and hold at least one entry; for example, an empty list with a valid
            // password fails with the 卡列表 message.
            if (ErrMsg.Length == 0 && !(con.item != null && con.item.Count > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 卡列表";
            }
            if (ErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }
            else
            {
                // Password verification and QR creation are done by WeChatCentPayPswVerify; this
                // method checks only presence, not the password's value.
                WeChatBuyGiftCardProc.WeChatCentPayPswVerify(out Resp, con, app);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(Resp).Replace("\r\n", "");
            }
        }


        /// <summary>
        /// 退还礼品卡二维码
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerReFundGiftCardQr(String reqJsonStr, out String respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface Resp = new CrmAppInterface();

            string ErrMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }

            //解析请求报文的通用部分
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGiftCardPayPswCon con = null;

            if (app != null && app.data != null)
            {
                // Same condition type as the payment-QR handler.
                con = JsonConvert.DeserializeObject<WeChatGiftCardPayPswCon>(app.data.ToString());
            }
            if (ErrMsg.Length == 0 && con == null)
            {
                ErrMsg = "非法请求：缺少必要参数data";
            }

            if (ErrMsg.Length == 0)
            {
                bool bre = CrmPubUtils.CheckSign(con, app.timestamp, app.sign, out ErrMsg);
                if (!bre)
                {
                    ErrMsg = "签名失败";
                }
            }
            // Only the password is required for a refund QR; item is not checked, so an empty or
            // absent list reaches WeChatReFundGiftCardQr.
            if (ErrMsg.Length == 0 && !(con.psw != null && con.psw.Length > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 密码";
            }
          
            if (ErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }
            else
            {
                // The refund QR response is serialized with the non-list serializer like the
                // payment QR.
                WeChatBuyGiftCardProc.WeChatReFundGiftCardQr(out Resp, con, app);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(Resp).Replace("\r\n", "");
            }
        }


        /// <summary>
        /// 获取是否开启指纹支付
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetIsOpenfingerpay(String reqJsonStr, out String respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface Resp = new CrmAppInterface();

            string ErrMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }

            //解析请求报文的通用部分
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            wechatfinger wechatfinger = null;

            if (app != null && app.data != null)
            {
                // The fingerprint-setting query parses its data into wechatfinger; the local
                // variable has the same name as its type.
                wechatfinger = JsonConvert.DeserializeObject<wechatfinger>(app.data.ToString());
            }
            // Unlike the other handlers here, this one never calls CheckSign, so a non-null data
            // object is its only requirement.
            if (ErrMsg.Length == 0 && wechatfinger == null)
            {
                ErrMsg = "非法请求：缺少必要参数data";
            }
       
            if (ErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }
            else
            {
                // The argument order differs from the other processor calls: the envelope comes
                // before the condition.
                WeChatBuyGiftCardProc.GetIsopenFingerpay(out Resp, app, wechatfinger);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(Resp).Replace("\r\n", "");
            }
        }


        #endregion


        #region 微信积分兑优惠券


        //获取可兑换优惠券列表
        private void WeChatServerGetCouponByQuotaCentRule(String reqJsonStr, out String respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface Resp = new CrmAppInterface();

            string ErrMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }

            //解析请求报文的通用部分
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            GetCouponByCentRuleList_Param con = null;

            if (app != null && app.data != null)
            {
                // GetCouponByCentRuleList_Param is shared by the single-venue and multi-venue
                // coupon-list handlers.
                con = JsonConvert.DeserializeObject<GetCouponByCentRuleList_Param>(app.data.ToString());
            }
            if (ErrMsg.Length == 0 && con == null)
            {
                ErrMsg = "非法请求：缺少必要参数data";
            }

            if (ErrMsg.Length == 0)
            {
                bool bre = CrmPubUtils.CheckSign(con, app.timestamp, app.sign, out ErrMsg);
                if (!bre)
                {
                    ErrMsg = "签名失败";
                }
            }

            // No field checks follow the signature; the list filter is passed to the processor as
            // parsed.
            if (ErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }
            else
            {
                // The coupon list comes from WeChatCouponByQuotaCentProc rather than the gift-card
                // processor used by the earlier handlers.
                WeChatCouponByQuotaCentProc.WeChatGetCouponByQuotaCentRule(out Resp, con, app);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(Resp).Replace("\r\n", "");
            }
        }

        //获取可兑换优惠券列表 多场所
        private void WeChatServerGetCouponByQuotaCentRuleMC(String reqJsonStr, out String respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface Resp = new CrmAppInterface();

            string ErrMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }

            //解析请求报文的通用部分
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            GetCouponByCentRuleList_Param con = null;

            if (app != null && app.data != null)
            {
                // Same condition type and checks as the single-venue coupon list.
                con = JsonConvert.DeserializeObject<GetCouponByCentRuleList_Param>(app.data.ToString());
            }
            if (ErrMsg.Length == 0 && con == null)
            {
                ErrMsg = "非法请求：缺少必要参数data";
            }

            if (ErrMsg.Length == 0)
            {
                bool bre = CrmPubUtils.CheckSign(con, app.timestamp, app.sign, out ErrMsg);
                if (!bre)
                {
                    ErrMsg = "签名失败";
                }
            }

            if (ErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }
            else
            {
                // Only the processor method differs: WeChatGetCouponByQuotaCentRuleMC.
                WeChatCouponByQuotaCentProc.WeChatGetCouponByQuotaCentRuleMC(out Resp, con, app);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(Resp).Replace("\r\n", "");
            }
        }
        //获取兑换优惠券详情
        private void WeChatServerGetCouponByQuotaCentDetail(String reqJsonStr, out String respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface Resp = new CrmAppInterface();

            string ErrMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }

            //解析请求报文的通用部分
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetCouponByQuotaCentDetail_Param con = null;

            if (app != null && app.data != null)
            {
                // WeChatGetCouponByQuotaCentDetail_Param carries the rule id, coupon id and coupon
                // type that pick one exchangeable coupon.
                con = JsonConvert.DeserializeObject<WeChatGetCouponByQuotaCentDetail_Param>(app.data.ToString());
            }
            if (ErrMsg.Length == 0 && con == null)
            {
                ErrMsg = "非法请求：缺少必要参数data";
            }

            if (ErrMsg.Length == 0)
            {
                bool bre = CrmPubUtils.CheckSign(con, app.timestamp, app.sign, out ErrMsg);
                if (!bre)
                {
                    ErrMsg = "签名失败";
                }
            }

            // All three ids must be positive, in the order rule, coupon, type. For example, billId
            // 3, couponId 0 and couponType 1 fail with the 优惠券标识 message.
            if (ErrMsg.Length == 0 && !(con.billId > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 规则ID";
            }
            if (ErrMsg.Length == 0 && !(con.couponId > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 优惠券标识";
            }
            if (ErrMsg.Length == 0 && !(con.couponType > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 优惠券类型";
            }
           
            if (ErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }
            else
            {
                // The detail is built by WeChatGetCouponByQuotaCentDetail only after all three ids
                // pass.
                WeChatCouponByQuotaCentProc.WeChatGetCouponByQuotaCentDetail(out Resp, con, app);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(Resp).Replace("\r\n", "");
            }
        }



        //兑换优惠券提交
        private void WeChatServerSubmitCouponByQuotaCent(String reqJsonStr, out String respJsonStr)
        {
            respJsonStr = string.Empty;

            CrmAppInterface Resp = new CrmAppInterface();

            string ErrMsg = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                ErrMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }

            //解析请求报文的通用部分
            AppHtml5Interface app = new AppHtml5Interface();
            app = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSubmitCouponByQuotaCent_Param con = null;

            if (app != null && app.data != null)
            {
                // The exchange submission parses into WeChatSubmitCouponByQuotaCent_Param. On top
                // of the three ids checked by the detail handler, it adds a count and a payment
                // type.
                con = JsonConvert.DeserializeObject<WeChatSubmitCouponByQuotaCent_Param>(app.data.ToString());
            }
            if (ErrMsg.Length == 0 && con == null)
            {
                ErrMsg = "非法请求：缺少必要参数data";
            }

            if (ErrMsg.Length == 0)
            {
                bool bre = CrmPubUtils.CheckSign(con, app.timestamp, app.sign, out ErrMsg);
                if (!bre)
                {
                    ErrMsg = "签名失败";
                }
            }

            if (ErrMsg.Length == 0 && !(con.billId > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 规则ID";
            }
            if (ErrMsg.Length == 0 && !(con.couponId > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 优惠券标识";
            }
            if (ErrMsg.Length == 0 && !(con.couponType > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 优惠券类型";
            }
            // couponNumber must be at least 1; no upper bound is checked here.
            if (ErrMsg.Length == 0 && !(con.couponNumber > 0))
            {
                ErrMsg = "非法请求：缺少必要参数 兑换数量";
            }
            // payType only has to be positive; which positive values are accepted is not checked
            // in this method.
            if (ErrMsg.Length == 0 && !(con.payType> 0))
            {
                ErrMsg = "非法请求：缺少必要参数 支付方式不正确";
            }
            if (ErrMsg.Length > 0)
            {
                respJsonStr = SpellFailJson((int)ErrorCode.RequestParamError, ErrMsg);
                return;
            }
            else
            {
                // The exchange is carried out by WeChatSubmitCouponByQuotaCent, and its result is
                // serialized like the other submit handlers.
                WeChatCouponByQuotaCentProc.WeChatSubmitCouponByQuotaCent(out Resp, con, app);
                respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(Resp).Replace("\r\n", "");
            }
        }
        #endregion
    }
}
