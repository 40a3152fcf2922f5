/*
 * Request handlers for WeChat-facing parking, member, share, activity and coupon requests, each
 * turning a raw request JSON string into a response JSON string through its out parameter. Most
 * handlers follow one pipeline. They reject an empty body, deserialize the AppHtml5Interface
 * envelope, then deserialize its data member into a payload type for that request. They verify the
 * signature with CrmPubUtils.CheckSign against the envelope's timestamp and sign, then check the
 * required payload fields. All checks share one emsg string and each runs only while it is still
 * empty, so the first failure is the one sent back through SpellFailJson. Once validation passes,
 * payload and envelope go to a static processor method that fills a CrmAppInterface result, which
 * is serialized and stripped of CRLF pairs; four handlers skip payload parsing and signing and
 * pass only the envelope.
 */
using System;
using System.Web;
using System.Web.SessionState;
using Newtonsoft.Json;

namespace BravaLia.Crm.AppServer.Web
{
	/// <summary>
	/// APP服务处理类
	/// 通过handler接收客户端的json然后分发处理，返回客户端json
	/// 
	/// </summary>

	public partial class WXHandler : IHttpHandler
	{
		/// <summary>
        /// 查询积分金额
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        void WeChatServerfindJifenMoney(string reqJsonStr, out string respJsonStr)
        {
            // respJsonStr is assigned again on each return path below; emsg collects the first
            // validation failure and stays empty only while every check has passed.
            respJsonStr = string.Empty;
            // The processor call at the end takes rs as an out argument, so the instance created
            // here is replaced before it is serialized.
            CrmAppInterface rs = new CrmAppInterface();
            string emsg = string.Empty;
            // A null or zero-length body fails at once with the generic missing-parameter message,
            // before any JSON parsing is attempted.
            if (null == reqJsonStr || reqJsonStr.Length == 0)
            {
                emsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            AppHtml5Interface ai = new AppHtml5Interface();

            // A body of literal JSON null makes Newtonsoft return null here, which leaves data
            // null below; malformed JSON makes it throw, and this method does not catch that.
            ai = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatjifenmoney data = null;

            if (null != ai)
            {
                if (null != ai.data)
                {
                    // The envelope's data value is turned back into text with ToString and parsed
                    // a second time into the typed payload that the checks and the processor use.
                    data = JsonConvert.DeserializeObject<WeChatjifenmoney>(ai.data.ToString());
                }
            }

            if (emsg.Length == 0)
            {
                // data is still null when either the envelope or its data member was missing;
                // setting emsg here makes every later check skip, which is what keeps ai.timestamp
                // and the payload fields from being read through a null reference.
                if (null == data)
                {
                    emsg = "非法请求：缺少必要参数data";
                }
            }

            if (emsg.Length == 0)
            {
                // emsg is an out argument, so whatever CheckSign writes replaces the empty string.
                // A false result is reported with the fixed signature-failure text, while a true
                // result lets the chain go on only if CheckSign left emsg empty.
                bool issign = CrmPubUtils.CheckSign(data, ai.timestamp, ai.sign, out emsg);

                if (!issign)
                {
                    emsg = "签名失败";
                }
            }

            if (emsg.Length == 0)
            {
                // Written as !(x > 0), so zero and negative values both fail: VipType 0 is
                // rejected, VipType 1 passes.
                if (!(data.VipType > 0))
                {
                    emsg = "非法请求：缺少必要参数 卡类型";
                }
            }

            if (emsg.Length == 0)
            {
                // StoreId and HYID follow the same strictly positive rule as VipType, and they are
                // checked in this order, so a payload with all three at 0 reports only the
                // card-type message.
                if (!(data.StoreId > 0))
                {
                    emsg = "非法请求：缺少必要参数 门店ID";
                }
            }

            if (emsg.Length == 0)
            {
                if (!(data.HYID > 0))
                {
                    emsg = "非法请求：缺少必要参数 会员ID";
                }
            }
            // Any message from the chain becomes a failure response with code 2 and stops here, so
            // the processor only ever sees a non-null, signed payload with positive VipType,
            // StoreId and HYID.
            if (emsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            // WeChatMyCarProc fills rs through its out parameter from the validated payload
            // together with the envelope.
            WeChatMyCarProc.WeChatfindJifenMoney(out rs, data, ai);

            // The result is serialized by Json_ToShortDateString and every CRLF pair is removed to
            // give a single-line response; a lone LF without a preceding CR is left in place.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rs).Replace("\r\n", "");


        }

		/// <summary>
        /// 提交兑换停车
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        void WeChatServerSubmitParkingPaymentJifen(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface rs = new CrmAppInterface();
            string emsg = string.Empty;
            if (null == reqJsonStr || reqJsonStr.Length == 0)
            {
                emsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            AppHtml5Interface ai = new AppHtml5Interface();

            // Same envelope-then-payload parsing as the points lookup, here into
            // WeChatSubmitParkJifen.
            ai = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSubmitParkJifen data = null;

            if (null != ai)
            {
                if (null != ai.data)
                {
                    data = JsonConvert.DeserializeObject<WeChatSubmitParkJifen>(ai.data.ToString());
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data)
                {
                    emsg = "非法请求：缺少必要参数data";
                }
            }

            if (emsg.Length == 0)
            {
                // Signature verification runs before any field check, so a badly signed request
                // reports the signature failure even when fields are also missing.
                bool issign = CrmPubUtils.CheckSign(data, ai.timestamp, ai.sign, out emsg);

                if (!issign)
                {
                    emsg = "签名失败";
                }
            }


            if (emsg.Length == 0)
            {
                // From here the parking fields are required one after another. The order decides
                // which message the client sees when several are missing: gzid 0 together with
                // storeId 0 reports only the rule-ID message.
                if (!(data.gzid > 0))
                {
                    emsg = "非法请求：缺少必要参数规则ID";
                }
            }

            if (emsg.Length == 0)
            {
                if (!(data.storeId > 0))
                {
                    emsg = "非法请求：缺少必要参数门店Id";
                }
            }

            if (emsg.Length == 0)
            {
                // point and je use <= 0, the same bound that !(x > 0) gives elsewhere, so both
                // must be strictly positive; point 0 with je 5 fails on point.
                if (data.point <= 0)
                {
                    emsg = "非法请求：缺少必要参数 兑换积分";
                }
            }

            if (emsg.Length == 0)
            {
                if (data.je <= 0)
                {
                    emsg = "非法请求：缺少必要参数 兑换金额";
                }
            }

            if (emsg.Length == 0)
            {
                // String fields count as missing only when null or zero-length; a value made of
                // spaces passes this check.
                if (null == data.orderno || data.orderno.Length == 0)
                {
                    emsg = "非法请求：缺少必要参数orderno";
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data.plateno || data.plateno.Length == 0)
                {
                    emsg = "非法请求：缺少必要参数plateno";
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data.entertime || data.entertime.Length == 0)
                {
                    emsg = "非法请求：缺少必要参数entertime";
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data.endtime || data.endtime.Length == 0)
                {
                    emsg = "非法请求：缺少必要参数endtime";
                }
            }

            if (emsg.Length == 0)
            {
                // parkhour must be above zero, so a zero-length stay is rejected even when the
                // entry and end time strings are present.
                if (!(data.parkhour > 0))
                {
                    emsg = "非法请求：缺少必要参数停车时长";
                }
            }

            // Reaching the call requires a parsed payload, a valid signature and all nine field
            // checks above; any single failure returns code 2 with that field's message.
            if (emsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            // The validated payload and envelope are handed to
            // WeChatMyCarProc.WeChatSubmitParkingPaymentJifen, which sets rs.
            WeChatMyCarProc.WeChatSubmitParkingPaymentJifen(out rs, data, ai);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rs).Replace("\r\n", "");


        }

		/// <summary>
        /// 提交兑换订单失败
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        void WeChatServerSubmitParkingPaymentJifenFail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface rs = new CrmAppInterface();
            string emsg = string.Empty;
            if (null == reqJsonStr || reqJsonStr.Length == 0)
            {
                emsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            AppHtml5Interface ai = new AppHtml5Interface();

            ai = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSubmitParkJifen data = null;

            if (null != ai)
            {
                if (null != ai.data)
                {
                    // Parses the same WeChatSubmitParkJifen payload as
                    // WeChatServerSubmitParkingPaymentJifen.
                    data = JsonConvert.DeserializeObject<WeChatSubmitParkJifen>(ai.data.ToString());
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data)
                {
                    emsg = "非法请求：缺少必要参数data";
                }
            }

            if (emsg.Length == 0)
            {
                bool issign = CrmPubUtils.CheckSign(data, ai.timestamp, ai.sign, out emsg);

                if (!issign)
                {
                    emsg = "签名失败";
                }
            }

            if (emsg.Length == 0)
            {
                // The field rules here match WeChatServerSubmitParkingPaymentJifen one for one, so
                // a payload accepted by one handler is accepted by the other; changing a rule in
                // one without the other makes the two diverge.
                if (!(data.gzid > 0))
                {
                    emsg = "非法请求：缺少必要参数规则ID";
                }
            }

            if (emsg.Length == 0)
            {
                if (!(data.storeId > 0))
                {
                    emsg = "非法请求：缺少必要参数门店Id";
                }
            }

            if (emsg.Length == 0)
            {
                if (data.point <= 0)
                {
                    emsg = "非法请求：缺少必要参数 兑换积分";
                }
            }

            if (emsg.Length == 0)
            {
                if (data.je <= 0)
                {
                    emsg = "非法请求：缺少必要参数 兑换金额";
                }
            }

            if (emsg.Length == 0)
            {
                // orderno, plateno, entertime and endtime are each required as non-null, non-empty
                // strings, in that order.
                if (null == data.orderno || data.orderno.Length == 0)
                {
                    emsg = "非法请求：缺少必要参数orderno";
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data.plateno || data.plateno.Length == 0)
                {
                    emsg = "非法请求：缺少必要参数plateno";
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data.entertime || data.entertime.Length == 0)
                {
                    emsg = "非法请求：缺少必要参数entertime";
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data.endtime || data.endtime.Length == 0)
                {
                    emsg = "非法请求：缺少必要参数endtime";
                }
            }

            if (emsg.Length == 0)
            {
                if (!(data.parkhour > 0))
                {
                    emsg = "非法请求：缺少必要参数停车时长";
                }
            }

            if (emsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            // Only the processor method differs from the submit handler; it receives the same
            // payload and envelope.
            WeChatMyCarProc.WeChatSubmitParkingPaymentJifenFail(out rs, data, ai);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rs).Replace("\r\n", "");


        }

		/// <summary>
        /// 提交停车成功
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        void WeChatServerSubmitParkingPaymentSucccess(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface rs = new CrmAppInterface();
            string emsg = string.Empty;
            if (null == reqJsonStr || reqJsonStr.Length == 0)
            {
                emsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            AppHtml5Interface ai = new AppHtml5Interface();

            ai = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatPaySuccessCode data = null;

            if (null != ai)
            {
                if (null != ai.data)
                {
                    // WeChatPaySuccessCode is also the payload type of
                    // WeChatServerSubmitParkingPaymentFail, which checks one extra field.
                    data = JsonConvert.DeserializeObject<WeChatPaySuccessCode>(ai.data.ToString());
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data)
                {
                    emsg = "非法请求：缺少必要参数data";
                }
            }

            #region 签名验证
            if (emsg.Length == 0)
            {
                bool issign = CrmPubUtils.CheckSign(data, ai.timestamp, ai.sign, out emsg);

                if (!issign)
                {
                    emsg = "签名失败";
                }
            }
            #endregion
            #region 各种参数判断
            if (emsg.Length == 0)
            {
                // code, plateNo, freeTime, entryTime, parking_hour and orderNo are tested for null
                // or zero length; unlike the points flow, no numeric time or amount is required.
                if (null == data.code || !(data.code.Length > 0))
                {
                    emsg = "非法请求：缺少必要参数 微信流水号";
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data.plateNo || !(data.plateNo.Length > 0))
                {
                    emsg = "非法请求：缺少必要参数 车牌号";
                }
            }

            if (emsg.Length == 0)
            {
                // freeMoney uses < 0, so a zero reduction is accepted and only negative amounts
                // fail: 0 passes, -1 is rejected.
                if (data.freeMoney < 0)
                {
                    emsg = "非法请求：缺少必要参数 减免金额";
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data.freeTime || !(data.freeTime.Length > 0))
                {
                    emsg = "非法请求：缺少必要参数 减免时长";
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data.entryTime || !(data.entryTime.Length > 0))
                {
                    emsg = "非法请求：缺少必要参数 入场时间";
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data.parking_hour || !(data.parking_hour.Length > 0))
                {
                    emsg = "非法请求：缺少必要参数 停车时间";
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data.orderNo || !(data.orderNo.Length > 0))
                {
                    emsg = "非法请求：缺少必要参数 账单号";
                }
            }
            #endregion

            if (emsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            // The processor receives a payload whose freeMoney may be zero but never negative.
            WeChatMyCarProc.WeChatSubmitParkingPaymentSucccess(out rs, data, ai);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rs).Replace("\r\n", "");
        }

		/// <summary>
        /// 提交停车成功异常状态
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        void WeChatServerSubmitParkingPaymentFail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface rs = new CrmAppInterface();
            string emsg = string.Empty;
            if (null == reqJsonStr || reqJsonStr.Length == 0)
            {
                emsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            AppHtml5Interface ai = new AppHtml5Interface();

            ai = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatPaySuccessCode data = null;

            if (null != ai)
            {
                if (null != ai.data)
                {
                    // Same payload type and parsing as WeChatServerSubmitParkingPaymentSucccess.
                    data = JsonConvert.DeserializeObject<WeChatPaySuccessCode>(ai.data.ToString());
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data)
                {
                    emsg = "非法请求：缺少必要参数data";
                }
            }

            #region 签名验证
            if (emsg.Length == 0)
            {
                bool issign = CrmPubUtils.CheckSign(data, ai.timestamp, ai.sign, out emsg);

                if (!issign)
                {
                    emsg = "签名失败";
                }
            }
            #endregion
            #region 各种参数判断
            if (emsg.Length == 0)
            {
                if (null == data.code || !(data.code.Length > 0))
                {
                    emsg = "非法请求：缺少必要参数 微信流水号";
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data.plateNo || !(data.plateNo.Length > 0))
                {
                    emsg = "非法请求：缺少必要参数 车牌号";
                }
            }

            if (emsg.Length == 0)
            {
                // As in the success handler, only a negative freeMoney fails; zero is allowed.
                if (data.freeMoney < 0)
                {
                    emsg = "非法请求：缺少必要参数 减免金额";
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data.freeTime || !(data.freeTime.Length > 0))
                {
                    emsg = "非法请求：缺少必要参数 减免时长";
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data.entryTime || !(data.entryTime.Length > 0))
                {
                    emsg = "非法请求：缺少必要参数 入场时间";
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data.parking_hour || !(data.parking_hour.Length > 0))
                {
                    emsg = "非法请求：缺少必要参数 停车时间";
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data.orderNo || !(data.orderNo.Length > 0))
                {
                    emsg = "非法请求：缺少必要参数 账单号";
                }
            }

            if (emsg.Length == 0)
            {
                // freeDetail is the one field this handler requires beyond
                // WeChatServerSubmitParkingPaymentSucccess, so a payload that passes there but has
                // no freeDetail fails here with the reduction-detail message.
                if (null == data.freeDetail || !(data.freeDetail.Length > 0))
                {
                    emsg = "非法请求：缺少必要参数 减免详情";
                }
            }
            #endregion

            if (emsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            // Dispatches to WeChatMyCarProc.WeChatSubmitParkingPaymentFail once all eight field
            // checks have passed.
            WeChatMyCarProc.WeChatSubmitParkingPaymentFail(out rs, data, ai);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rs).Replace("\r\n", "");
        }

		/// <summary>
        /// 提交以支付添加优惠券，未对提交车场做减免失败
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        void WeChatServerSubmitParkingPaymentFailed(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface rs = new CrmAppInterface();
            string emsg = string.Empty;
            if (null == reqJsonStr || reqJsonStr.Length == 0)
            {
                emsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            AppHtml5Interface ai = new AppHtml5Interface();

            ai = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatPayCode data = null;

            if (null != ai)
            {
                if (null != ai.data)
                {
                    // WeChatPayCode is a separate payload type from WeChatPaySuccessCode and is
                    // used only by this handler.
                    data = JsonConvert.DeserializeObject<WeChatPayCode>(ai.data.ToString());
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data)
                {
                    emsg = "非法请求：缺少必要参数data";
                }
            }

            #region 签名验证
            if (emsg.Length == 0)
            {
                bool issign = CrmPubUtils.CheckSign(data, ai.timestamp, ai.sign, out emsg);

                if (!issign)
                {
                    emsg = "签名失败";
                }
            }
            #endregion
            #region 各种参数判断
            if (emsg.Length == 0)
            {
                // code is the only required field; no plate, time or amount fields are checked
                // before the processor runs.
                if (null == data.code || !(data.code.Length > 0))
                {
                    emsg = "非法请求：缺少必要参数 微信流水号";
                }
            }
            #endregion

            if (emsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            // The processor receives the payload after only the data, signature and code checks.
            WeChatMyCarProc.WeChatSubmitParkingPaymentFailed(out rs, data, ai);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rs).Replace("\r\n", "");
        }

		/// <summary>
        /// 删除车牌号
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        void WeChatServerDeleteMyCarNumber(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface rs = new CrmAppInterface();
            string emsg = string.Empty;
            if (null == reqJsonStr || reqJsonStr.Length == 0)
            {
                emsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            AppHtml5Interface ai = new AppHtml5Interface();

            ai = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatUpdateMyCarInfo data = null;

            if (null != ai)
            {
                if (null != ai.data)
                {
                    // WeChatUpdateMyCarInfo is shared with WeChatServerSubmitPayHYNumber, which
                    // applies the same checks.
                    data = JsonConvert.DeserializeObject<WeChatUpdateMyCarInfo>(ai.data.ToString());
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data)
                {
                    emsg = "非法请求：缺少必要参数data";
                }
            }

            if (emsg.Length == 0)
            {
                bool issign = CrmPubUtils.CheckSign(data, ai.timestamp, ai.sign, out emsg);

                if (!issign)
                {
                    emsg = "签名失败";
                }
            }

            if (emsg.Length == 0)
            {
                // carNumber is the only required field and must be non-null and non-empty.
                if (null == data.carNumber || !(data.carNumber.Length > 0))
                {
                    emsg = "非法请求：缺少必要参数 车牌号";
                }
            }

            if (emsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            // WeChatMyCarProc.WeChatDeleteMyCarNumber gets the validated payload and the envelope.
            WeChatMyCarProc.WeChatDeleteMyCarNumber(out rs, data, ai);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rs).Replace("\r\n", "");


        }

		/// <summary>
        /// 获得支付订单编号
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        void WeChatServerGetPayHYNumber(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface rs = new CrmAppInterface();
            string emsg = string.Empty;
            if (null == reqJsonStr || reqJsonStr.Length == 0)
            {
                emsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            AppHtml5Interface ai = new AppHtml5Interface();

            // Only the envelope is parsed; its data member is not read and no signature check
            // runs, so ai goes to the processor as parsed, null included for a body of JSON null.
            ai = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            // Nothing after the empty-body check writes emsg, so execution continues to the
            // processor.
            if (emsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            // This processor overload takes only the envelope, with no separate payload argument.
            WeChatMyCarProc.WeChatGetPayHYNumber(out rs, ai);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rs).Replace("\r\n", "");


        }

		/// <summary>
        /// 提交支付订单编号
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        void WeChatServerSubmitPayHYNumber(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface rs = new CrmAppInterface();
            string emsg = string.Empty;
            if (null == reqJsonStr || reqJsonStr.Length == 0)
            {
                emsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            AppHtml5Interface ai = new AppHtml5Interface();

            ai = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatUpdateMyCarInfo data = null;

            if (null != ai)
            {
                if (null != ai.data)
                {
                    // Parses the same WeChatUpdateMyCarInfo payload as
                    // WeChatServerDeleteMyCarNumber.
                    data = JsonConvert.DeserializeObject<WeChatUpdateMyCarInfo>(ai.data.ToString());
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data)
                {
                    emsg = "非法请求：缺少必要参数data";
                }
            }

            if (emsg.Length == 0)
            {
                bool issign = CrmPubUtils.CheckSign(data, ai.timestamp, ai.sign, out emsg);

                if (!issign)
                {
                    emsg = "签名失败";
                }
            }

            if (emsg.Length == 0)
            {
                // The signature check and the carNumber requirement match the delete handler
                // exactly; only the processor method differs.
                if (null == data.carNumber || !(data.carNumber.Length > 0))
                {
                    emsg = "非法请求：缺少必要参数 车牌号";
                }
            }

            if (emsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            // Dispatches to WeChatMyCarProc.WeChatSubmitPayHYNumber.
            WeChatMyCarProc.WeChatSubmitPayHYNumber(out rs, data, ai);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rs).Replace("\r\n", "");


        }






		

        /// <summary>
        /// 获取门店活动
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        void WeChatServerGetActivityByStore(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface rs = new CrmAppInterface();
            string emsg = string.Empty;
            if (null == reqJsonStr || reqJsonStr.Length == 0)
            {
                emsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            AppHtml5Interface ai = new AppHtml5Interface();

            ai = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetActByStoreCon data = null;

            if (null != ai)
            {
                if (null != ai.data)
                {
                    // WeChatGetActByStoreCon carries the store filter for the activity lookup.
                    data = JsonConvert.DeserializeObject<WeChatGetActByStoreCon>(ai.data.ToString());
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data)
                {
                    emsg = "非法请求：缺少必要参数data";
                }
            }

            if (emsg.Length == 0)
            {
                bool issign = CrmPubUtils.CheckSign(data, ai.timestamp, ai.sign, out emsg);

                if (!issign)
                {
                    emsg = "签名失败";
                }
            }

            if (emsg.Length == 0)
            {
                // storeId uses >= 0, so 0 is accepted and only negatives fail, unlike the points
                // lookup, where StoreId must be above zero.
                if (!(data.storeId >=0))
                {
                    emsg = "非法请求：缺少必要参数 门店id";
                }
            }
            if (emsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            // This request goes to WeChatLotteryProc rather than WeChatMyCarProc.
            WeChatLotteryProc.WeChatGetActivityByStore(out rs,data,ai);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rs).Replace("\r\n", "");
        
        }
	

		 /// <summary>
        /// 是否是vip
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        void WeChatServerGetIsVipInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface rs = new CrmAppInterface();
            string emsg = string.Empty;
            if (null == reqJsonStr || reqJsonStr.Length == 0)
            {
                emsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            AppHtml5Interface ai = new AppHtml5Interface();

            // Envelope only: no payload parsing and no signature check before
            // WeChatVipInfoProc.WeChatGetIsVipInfo receives ai.
            ai = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (emsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            // rs comes back from WeChatVipInfoProc and is serialized the same way as in the
            // payload-checking handlers.
            WeChatVipInfoProc.WeChatGetIsVipInfo(out rs, ai);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rs).Replace("\r\n", "");
        
        }


        /// <summary>
        /// 微信查看VIP送券信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        void WeChatServerCheckWeChatVipInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface rs = new CrmAppInterface();
            string emsg = string.Empty;
            if (null == reqJsonStr || reqJsonStr.Length == 0)
            {
                emsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            AppHtml5Interface ai = new AppHtml5Interface();

            ai = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            WeChatCheckWeChatVipInfo_P data = null;

            if (null != ai)
            {
                if (null != ai.data)
                {
                    // WeChatCheckWeChatVipInfo_P is shared with WeChatServerCheckWeChatVipInfoMC.
                    data = JsonConvert.DeserializeObject<WeChatCheckWeChatVipInfo_P>(ai.data.ToString());
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data)
                {
                    emsg = "非法请求：缺少必要参数data";
                }
            }

            if (emsg.Length == 0)
            {
                bool issign = CrmPubUtils.CheckSign(data, ai.timestamp, ai.sign, out emsg);

                if (!issign)
                {
                    emsg = "签名失败";
                }
            }

            if (emsg.Length == 0)
            {
                // At least one identifier is needed: the request fails only when openid and
                // unionid are both null or empty, so a payload with only unionid passes.
                if (string.IsNullOrEmpty(data.openid) && string.IsNullOrEmpty(data.unionid))
                {
                    emsg = "非法请求：缺少必要参数 openid或unionid";
                }
            }

            if (emsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            // WeChatVipInfoProc.WeChatCheckWeChatVipInfo receives the payload with at least one of
            // the two identifiers set.
            WeChatVipInfoProc.WeChatCheckWeChatVipInfo(out rs,data,ai);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rs).Replace("\r\n", "");
        
        }

		/// <summary>
        /// 微信查看VIP送券信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        void WeChatServerCheckWeChatVipInfoMC(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface rs = new CrmAppInterface();
            string emsg = string.Empty;
            if (null == reqJsonStr || reqJsonStr.Length == 0)
            {
                emsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            AppHtml5Interface ai = new AppHtml5Interface();

            ai = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            WeChatCheckWeChatVipInfo_P data = null;

            if (null != ai)
            {
                if (null != ai.data)
                {
                    // Same payload type and the same data, signature and identifier checks as
                    // WeChatServerCheckWeChatVipInfo.
                    data = JsonConvert.DeserializeObject<WeChatCheckWeChatVipInfo_P>(ai.data.ToString());
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data)
                {
                    emsg = "非法请求：缺少必要参数data";
                }
            }

            if (emsg.Length == 0)
            {
                bool issign = CrmPubUtils.CheckSign(data, ai.timestamp, ai.sign, out emsg);

                if (!issign)
                {
                    emsg = "签名失败";
                }
            }

            if (emsg.Length == 0)
            {
                if (string.IsNullOrEmpty(data.openid) && string.IsNullOrEmpty(data.unionid))
                {
                    emsg = "非法请求：缺少必要参数 openid或unionid";
                }
            }

            if (emsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            // The only difference from WeChatServerCheckWeChatVipInfo is this call to the MC
            // variant of the processor.
            WeChatVipInfoProc.WeChatCheckWeChatVipInfoMC(out rs,data,ai);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rs).Replace("\r\n", "");
        
        }
	

         /// <summary>
        /// 获取分享设置
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        void WeChatServerGetShareInformation(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface rs = new CrmAppInterface();
            string emsg = string.Empty;
            if (null == reqJsonStr || reqJsonStr.Length == 0)
            {
                emsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            AppHtml5Interface ai = new AppHtml5Interface();

            ai = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatShareCon data = null;

            if (null != ai)
            {
                if (null != ai.data)
                {
                    // WeChatShareCon carries shareId, which decides below which other fields are
                    // required.
                    data = JsonConvert.DeserializeObject<WeChatShareCon>(ai.data.ToString());
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data)
                {
                    emsg = "非法请求：缺少必要参数data";
                }
            }

            if (emsg.Length == 0)
            {
                bool issign = CrmPubUtils.CheckSign(data, ai.timestamp, ai.sign, out emsg);

                if (!issign)
                {
                    emsg = "签名失败";
                }
            }

            if (emsg.Length == 0)
            {
                // shareId and billId are checked for every share type with >= 0, so 0 is a valid
                // value for both.
                if (!(data.shareId>=0))
                {
                    emsg = "非法请求：缺少必要参数 分享id";
                }
            }

            if (emsg.Length == 0)
            {
                if (!(data.billId >= 0))
                {
                    emsg = "非法请求：缺少必要参数 记录编号";
                }
            }

            // These type-specific blocks sit outside any emsg guard, so the explicit null test on
            // data is what keeps them from reading a missing payload; the inner emsg tests still
            // keep them from overwriting an earlier failure.
            if (null != data && data.shareId == 3)
            {
                if (emsg.Length == 0)
                {
                    if (!(data.giftGroupFlag >= 0))
                    {
                        emsg = "非法请求：缺少必要参数 礼包标记";
                    }
                }

                // giftGroupId is required only when giftGroupFlag is 2: with shareId 3 and
                // giftGroupFlag 1, giftGroupId is never examined.
                if (data.giftGroupFlag == 2)
                {
                    if (emsg.Length == 0)
                    {
                        if (!(data.giftGroupId >= 0))
                        {
                            emsg = "非法请求：缺少必要参数 礼包id";
                        }
                    }
                }

            }

            // shareId 4 requires couponId, ruleId and storeId, each at 0 or above. Any shareId
            // other than 3 or 4 adds no checks beyond shareId and billId.
            if (null != data && data.shareId == 4)
            {
                if (emsg.Length == 0)
                {
                    if (!(data.couponId>=0))
                    {
                        emsg = "非法请求：缺少必要参数 优惠券id";
                    }
                }

                if (emsg.Length == 0)
                {
                    if (!(data.ruleId >= 0))
                    {
                        emsg = "非法请求：缺少必要参数 规则id";
                    }
                }
                if (emsg.Length == 0)
                {
                    if (!(data.storeId >= 0))
                    {
                        emsg = "非法请求：缺少必要参数 门店id";
                    }
                }
            }

            if (emsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            // WeChatShareProc receives the payload once every rule for its shareId has passed.
            WeChatShareProc.WeChatGetShareInformation(out rs,data,ai);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rs).Replace("\r\n", "");
        
        }


		 /// <summary>
        /// 获取卖点游戏活动背景图
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        void WeChatServerGetSaleGameImg(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface rs = new CrmAppInterface();
            string emsg = string.Empty;
            if (null == reqJsonStr || reqJsonStr.Length == 0)
            {
                emsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            AppHtml5Interface ai = new AppHtml5Interface();

            // Envelope only, with no signature check: ai is passed straight to
            // WeChatSellGameProc.WeChatGetSaleGameImg.
            ai = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            if (emsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            // rs is produced by WeChatSellGameProc and serialized with CRLF pairs removed, as in
            // the other handlers.
            WeChatSellGameProc.WeChatGetSaleGameImg(out rs, ai);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rs).Replace("\r\n", "");
        
        }

		

		/// <summary>
        ///兑换卡券List
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        void WeChatServerGetCenChangeBrief(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface rs = new CrmAppInterface();
            string emsg = string.Empty;
            if (null == reqJsonStr || reqJsonStr.Length == 0)
            {
                emsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            AppHtml5Interface ai = new AppHtml5Interface();

            // Envelope only, like the game-image handler: no payload, no signature check, and ai
            // goes to WeChatCouponByCentProc.
            ai = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            if (emsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            // WeChatCouponByCentProc.WeChatGetCenChangeBrief takes only the envelope.
            WeChatCouponByCentProc.WeChatGetCenChangeBrief(out rs, ai);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rs).Replace("\r\n", "");
        
        }

		 /// <summary>
        /// 获取粉丝信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        void WeChatServerGetFansInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface rs = new CrmAppInterface();
            string emsg = string.Empty;
            if (null == reqJsonStr || reqJsonStr.Length == 0)
            {
                emsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            AppHtml5Interface ai = new AppHtml5Interface();

            ai = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetFansInfoamtionCon data = null;

            if (null != ai)
            {
                if (null != ai.data)
                {
                    // WeChatGetFansInfoamtionCon carries the fan identifier for the lookup.
                    data = JsonConvert.DeserializeObject<WeChatGetFansInfoamtionCon>(ai.data.ToString());
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data)
                {
                    emsg = "非法请求：缺少必要参数data";
                }
            }

            if (emsg.Length == 0)
            {
                bool issign = CrmPubUtils.CheckSign(data, ai.timestamp, ai.sign, out emsg);

                if (!issign)
                {
                    emsg = "签名失败";
                }
            }

            if (emsg.Length == 0)
            {
                // fansCode must be a non-null, non-empty string; no other payload field is
                // checked.
                if (null == data.fansCode || !(data.fansCode.Length > 0))
                {
                    emsg = "非法请求：缺少必要参数 粉丝号";
                }
            }
            if (emsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            // This fan lookup goes through WeChatVipInfoProc, the same processor class as the VIP
            // handlers.
            WeChatVipInfoProc.WeChatGetFansInfo(out rs, data, ai);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rs).Replace("\r\n", "");
        
        }


		/// <summary>
        /// 卡券生成二维码
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        void WeChatServerGetCodeCouponQrCode(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface rs = new CrmAppInterface();
            string emsg = string.Empty;
            if (null == reqJsonStr || reqJsonStr.Length == 0)
            {
                emsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            AppHtml5Interface ai = new AppHtml5Interface();

            ai = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetCodeCouponQrCodeCon data = null;

            if (null != ai)
            {
                if (null != ai.data)
                {
                    // WeChatGetCodeCouponQrCodeCon carries the coupon code to render.
                    data = JsonConvert.DeserializeObject<WeChatGetCodeCouponQrCodeCon>(ai.data.ToString());
                }
            }

            if (emsg.Length == 0)
            {
                if (null == data)
                {
                    emsg = "非法请求：缺少必要参数data";
                }
            }

            if (emsg.Length == 0)
            {
                bool issign = CrmPubUtils.CheckSign(data, ai.timestamp, ai.sign, out emsg);

                if (!issign)
                {
                    emsg = "签名失败";
                }
            }

            if (emsg.Length == 0)
            {
                // code is the only required field, and an empty string counts as missing.
                if (null == data.code || !(data.code.Length > 0))
                {
                    emsg = "非法请求：缺少必要参数 券号";
                }
            }

            if (emsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, emsg);
                return;
            }

            // WeChatCodeCouponProc builds the result from the validated code and the envelope; its
            // output is serialized and stripped of CRLF pairs like every other handler's.
            WeChatCodeCouponProc.WeChatGetCodeCouponQrCode(out rs, data, ai);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(rs).Replace("\r\n", "");
        
        }

	}
}
