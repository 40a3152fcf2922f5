/*
 * Handles member-service requests for the partial WeChatInterface handler. Each private method
 * takes one raw JSON request string and hands back a JSON response string through its out
 * parameter. All but the activation-code handler first read the request as an AppHtml5Interface
 * envelope, and most of them then parse the text of its data member again as that endpoint's own
 * parameter type. Checks run in a fixed order, with the signature (where one is checked) before
 * the fields, and only the first failure text is kept in checkResult. Any failure returns
 * SpellFailJson(2, message) at once; otherwise a processing class fills a CrmAppInterface, which
 * is serialized by Json_ToShortDateString with Environment.NewLine removed.
 */
namespace CrmAppServerWeb
{
    using System;
    using System.Web;
    using System.Web.SessionState;
    using BravaLia.Crm.AppServer;
    using Newtonsoft.Json;

    /// <summary>
    /// 交易单管理接口
    /// </summary>
    public partial class WeChatInterface : IHttpHandler 
    {
        #region 自定义方法

        #region 会员系统相关接口

        /// <summary>
        /// Checks a gift-card purchase request whose required fields depend on rePay, then passes
        /// it with the envelope to WeChatBuyGiftCardProc.WeChatSubmitBuyActivityGiftCard.
        /// </summary>
        private void WeChatServerSubmitBuyActivityGiftCard(string reqJsonStr, out string respJsonStr)
        {
            // An out parameter must be assigned on every path before return, so the empty string
            // holds until a failure text or the serialized result replaces it.
            respJsonStr = string.Empty;
            // This instance is only a placeholder: it is passed as an out argument to the
            // processing call, which must assign it.
            CrmAppInterface respInterface = new CrmAppInterface();
            // Holds the first failure message. Every later check first tests Length == 0, so an
            // earlier message is never replaced by a later one.
            string checkResult = string.Empty;
            // 接口参数校验            
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                checkResult = "非法请求：缺少必要参数";
                // An empty body fails here with a generic missing-parameter message and never
                // reaches JsonConvert.
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            ///开始反序列化传入对象，后台进行处理
            AppHtml5Interface tt = new AppHtml5Interface();
            // The deserialized envelope replaces the instance created just above. Text that is not
            // valid JSON makes JsonConvert throw here instead of producing a failure response.
            tt = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatPayGiftCardCondition reqData = null;
            if ((tt != null) && (tt.data != null))
            {
                // The text of data is parsed a second time as the purchase parameters. When tt or
                // tt.data is null, reqData stays null and the next check reports it.
                reqData = JsonConvert.DeserializeObject<WeChatPayGiftCardCondition>(tt.data.ToString());                        
            }


            // A missing payload gets its own message, and the Length guard on every later check
            // keeps them from reading members of a null reqData.
            if ((checkResult.Length == 0) && (reqData == null))
            {
                checkResult = "非法请求：缺少必要参数data";
            }

            if (checkResult.Length == 0)
            {
                // CheckSign writes checkResult through its out parameter. On a false return that
                // text is replaced by 签名失败; on a true return whatever it wrote stays and still
                // governs the checks below.
                bool boolrty = CrmPubUtils.CheckSign(reqData,tt.timestamp,tt.sign,out checkResult);
                if (!boolrty)
                {
                    checkResult = "签名失败";
                }
            }

            // A negative rePay is refused. Zero, one and two each select a different set of
            // required fields below. A value above two matches none of those branches, so only the
            // payload, signature and non-negative checks apply to it.
            if ((checkResult.Length == 0) && (reqData.rePay < 0))
            {
                checkResult = "非法请求：缺少必要参数 rePay";
            }


            // With rePay 0, billId, payAmount, quantity, faceAmount, totalMoney and cardImgId must
            // all be positive, and code, timeStart and timeEnd must be non-empty. They are tested
            // in that order. For example, billId 8 with payAmount 0 stops at the 实际支付金额 message,
            // and quantity and every field after it are not examined.
            if ((checkResult.Length == 0) && (reqData.rePay == 0))
            {

                if ((checkResult.Length == 0) && (reqData.billId <= 0))
                {
                    checkResult = "非法请求：缺少必要参数 规则ID";
                }
                
                if ((checkResult.Length == 0) && (reqData.payAmount <= 0))
                {
                    checkResult = "非法请求：缺少必要参数 实际支付金额";
                }
                if ((checkResult.Length == 0) && (reqData.quantity <= 0))
                {
                    checkResult = "非法请求：缺少必要参数 购买数量";
                }
                if ((checkResult.Length == 0) && (reqData.faceAmount <= 0 ))
                {
                    checkResult = "非法请求：缺少必要参数 面值金额";
                }
                // Length <= 0 on a string is the same test as an empty string, so null and "" are
                // both refused.
                if ((checkResult.Length == 0) && (reqData.code == null || reqData.code.Length <= 0))
                {
                    checkResult = "非法请求：缺少必要参数 订单号";
                }
                if ((checkResult.Length == 0) && (reqData.totalMoney <= 0 ))
                {
                    checkResult = "非法请求：缺少必要参数 总金额";
                }
                if ((checkResult.Length == 0) && (reqData.cardImgId <= 0))
                {
                    checkResult = "非法请求：缺少必要参数 卡面选择";
                }
                // The start and end times are only checked for presence; their text is not parsed
                // as a date here.
                if ((checkResult.Length == 0) && (reqData.timeStart == null || reqData.timeStart.Length <= 0))
                {
                    checkResult = "非法请求：缺少必要参数 开始时间";
                }
                if ((checkResult.Length == 0) && (reqData.timeEnd == null || reqData.timeEnd.Length <= 0))
                {
                    checkResult = "非法请求：缺少必要参数 结束时间";
                }
            }

            // With rePay 1 only the order code and reFound are required, and none of the purchase
            // amounts are checked.
            if ((checkResult.Length == 0) && (reqData.rePay == 1))
            {
                if ((checkResult.Length == 0) && (reqData.code == null || reqData.code.Length <= 0))
                {
                    checkResult = "非法请求：缺少必要参数 订单号";
                }
                if ((checkResult.Length == 0) && (reqData.reFound == null || reqData.reFound.Length <= 0))
                {
                    checkResult = "非法请求：缺少必要参数 reFound";
                }
            }
            
            // With rePay 2 the order code is the only field checked.
            if ((checkResult.Length == 0) && (reqData.rePay == 2))
            {
                if ((checkResult.Length == 0) && (reqData.code == null || reqData.code.Length <= 0))
                {
                    checkResult = "非法请求：缺少必要参数 订单号";
                }
            }
            
            // A message from the payload, signature or field checks ends the request here with the
            // failure JSON.
            if (checkResult.Length > 0)
            {
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }

           
            // reqData is non-null on this path. The envelope tt travels with it, and respInterface
            // becomes whatever this call assigns.
            WeChatBuyGiftCardProc.WeChatSubmitBuyActivityGiftCard(out respInterface, reqData,tt);
            // Json_ToShortDateString serializes the result object.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInterface);
            // Only the exact Environment.NewLine sequence (\r\n on Windows) is removed, so the
            // response becomes one line. The removal also applies to such sequences inside string
            // values.
            respJsonStr = respJsonStr.Replace(Environment.NewLine, "");
        }

        /// <summary>
        /// 会员交易单管理
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetMyAccount(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInterface = new CrmAppInterface();
            string checkResult = string.Empty;
            // 接口参数校验            
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                checkResult = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            ///开始反序列化传入对象，后台进行处理
            AppHtml5Interface tt = new AppHtml5Interface();
            tt = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatConditionOfYearMonth reqData = null;
            
            // This handler has no separate check for a missing data payload. A null reqData goes
            // straight into CheckSign and, if that passes, on to the processing call.
            if ((tt != null) && (tt.data != null))
            {
                reqData = JsonConvert.DeserializeObject<WeChatConditionOfYearMonth>(tt.data.ToString());
            }

            if (checkResult.Length == 0)
            {
                // As elsewhere, a false return replaces CheckSign's message with 签名失败. A true
                // return leaves checkResult as CheckSign wrote it.
                bool boolrty = CrmPubUtils.CheckSign(reqData,tt.timestamp, tt.sign, out checkResult);
                if (!boolrty)
                {
                    checkResult = "签名失败";
                }
            }
            if (checkResult.Length > 0)
            {
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }

            // Argument order here is envelope first, then the year-month condition, unlike the
            // handlers that pass reqData before tt.
            WeChatVipSaleBillProc.WeChatGetMyAccountInfo(out respInterface, tt, reqData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInterface);
            respJsonStr = respJsonStr.Replace(Environment.NewLine, "");
        }

        /// <summary>
        /// 微信账户明细  serverGetAccountDetail
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipSaleBillDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInterface = new CrmAppInterface();
            string checkResult = string.Empty;
            // 接口参数校验            
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                checkResult = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            ///开始反序列化传入对象，后台进行处理
            AppHtml5Interface tt = new AppHtml5Interface();
            tt = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatSellBillDetail reqData = null;
            if ((tt != null) && (tt.data != null))
            {
                // The payload is parsed as WeChatSellBillDetail. No field of it is checked here
                // beyond its presence and the signature.
                reqData = JsonConvert.DeserializeObject<WeChatSellBillDetail>(tt.data.ToString());
            }

            if ((checkResult.Length == 0) && (reqData == null))
            {
                checkResult = "非法请求：缺少必要参数data";
            }

            if (checkResult.Length == 0)
            {
                // The signature covers reqData together with the envelope's timestamp and sign. A
                // mismatch is reported before any processing runs.
                bool boolrty = CrmPubUtils.CheckSign(reqData, tt.timestamp, tt.sign, out checkResult);
                if (!boolrty)
                {
                    checkResult = "签名失败";
                }
            }

            if (checkResult.Length > 0)
            {
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }

            // The processing class receives the validated detail condition and the envelope, and
            // it alone decides what the result holds.
            WeChatVipSaleBillProc.WeChatGetVipSaleBillDetail(out respInterface, reqData,tt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInterface);
            respJsonStr = respJsonStr.Replace(Environment.NewLine, "");
        }


        /// <summary>
        /// 微信开卡-升级APP
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerOpenCardAPP(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInterface = new CrmAppInterface();
            string checkResult = string.Empty;
            // 接口参数校验            
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                checkResult = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            ///开始反序列化传入对象，后台进行处理
            AppHtml5Interface tt = new AppHtml5Interface();
            tt = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatOpenCardAPP reqData = null;
            if ((tt != null) && (tt.data != null))
            {
                // Parses the account-opening fields: name, mobile, ID number and verify code.
                reqData = JsonConvert.DeserializeObject<WeChatOpenCardAPP>(tt.data.ToString());
            }

            if ((checkResult.Length == 0) && (reqData == null))
            {
                checkResult = "非法请求：缺少必要参数data";
            }

            if (checkResult.Length == 0)
            {
                ///生成签名
                string reqSign = CrmPubUtils.GetSign(reqData, tt);
                // The signature is computed locally by GetSign from reqData and tt, and tt.sign
                // must be present and equal to it. String.Equals compares ordinally, so any
                // difference in letter case fails.
                if (tt.sign == null || (!tt.sign.Equals(reqSign)))
                {
                    checkResult = "数字签名失败";
                }
            }

            // Name, mobile and ID number are required in that order. The first one missing sets
            // the only message reported.
            if ((checkResult.Length == 0) && (reqData.vipName == null || reqData.vipName.Length == 0))
            {
                checkResult = "非法请求：缺少必要参数 会员姓名";
            }

            if ((checkResult.Length == 0) && (reqData.mobile == null || reqData.mobile.Length == 0))
            {
                checkResult = "非法请求：缺少必要参数 手机号";
            }
            if ((checkResult.Length == 0) && (reqData.IDNumber == null || reqData.IDNumber.Length == 0))
            {
                checkResult = "非法请求：缺少必要参数 身份证号";
            }

            // Returning here ensures Check_OpenCard_In only ever receives a non-empty name, ID
            // number and phone.
            if (checkResult.Length > 0)
            {
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }

            ///在这里添加手机号验证信息
            OpenCard openCard = new OpenCard();
            string strMessage = string.Empty;
            // The OpenCard check object mixes sources: name, ID number and phone come from the
            // payload, while unionid comes from the envelope.
            openCard.name = reqData.vipName;
            openCard.idno = reqData.IDNumber;
            openCard.unionid = tt.unionid;
            openCard.phone = reqData.mobile;
            // When the check fails, its own message becomes the failure text returned to the
            // client. When it succeeds, checkResult is still empty.
            bool iii = Check_OpenCard_In(out strMessage, openCard);
            if (!iii)
            {
                checkResult = strMessage;
            }

            // The verify code is tested only after Check_OpenCard_In, so a request missing just
            // its code still runs that check first. It then fails with the 验证码 message.
            if ((checkResult.Length == 0) && (reqData.verifyCode == null || reqData.verifyCode.Length == 0))
            {
                checkResult = "非法请求：缺少必要参数 验证码";
            }

            if (checkResult.Length > 0)
            {
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }

            // Reached only when the signature, all required fields, Check_OpenCard_In and the
            // verify code have passed.
            WeChatOpenCardProc.WeChatOpenCardAPP(out respInterface, reqData,tt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInterface);
            respJsonStr = respJsonStr.Replace(Environment.NewLine, "");
        }


        /// <summary>
        /// 绑定会员卡信息-升级APP程序使用
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerBindCardAPP(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInterface = new CrmAppInterface();
            string checkResult = string.Empty;
            // 接口参数校验            
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                checkResult = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            ///开始反序列化传入对象，后台进行处理
            AppHtml5Interface tt = new AppHtml5Interface();
            tt = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatBindCard reqData = null;
            if ((tt != null) && (tt.data != null))
            {
                // Parses the card-binding fields: card number, mobile and verify code.
                reqData = JsonConvert.DeserializeObject<WeChatBindCard>(tt.data.ToString());
            }

            if ((checkResult.Length == 0) && (reqData == null))
            {
                checkResult = "非法请求：缺少必要参数data";
            }

            if (checkResult.Length == 0)
            {
                ///生成签名
                string reqSign = CrmPubUtils.GetSign(reqData, tt);
                // Same signature rule as account opening: tt.sign must exist and equal GetSign's
                // result exactly.
                if (tt.sign == null || (!tt.sign.Equals(reqSign)))
                {
                    checkResult = "数字签名失败";
                }
            }

            // Card number is checked before mobile, so a request missing both reports the
            // card-number message.
            if ((checkResult.Length == 0) && (reqData.vipNo == null || reqData.vipNo.Length == 0))
            {
                checkResult = "非法请求：缺少必要参数 会员卡号";
            }

            if ((checkResult.Length == 0) && (reqData.mobile == null || reqData.mobile.Length == 0))
            {
                checkResult = "非法请求：缺少必要参数 手机号";
            }
            // Returning here means Check_BindCard_In never sees an empty card number or phone.
            if (checkResult.Length > 0)
            {
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            ///在这里添加验证信息
            BindCard bindCard = new BindCard();
            string strMessage = string.Empty;
            bindCard.cardno = reqData.vipNo;
            // The BindCard field named openid is filled from the envelope's unionid, not from the
            // payload.
            bindCard.openid = tt.unionid;
            bindCard.phone = reqData.mobile;
            // A false result replaces checkResult with the message produced by Check_BindCard_In.
            bool iii = Check_BindCard_In(out strMessage, bindCard);
            if (!iii)
            {
                checkResult = strMessage;
            }


            // As in account opening, the verify code is checked only after the binding check has
            // passed.
            if ((checkResult.Length == 0) && (reqData.verifyCode == null || reqData.verifyCode.Length == 0))
            {
                checkResult = "非法请求：缺少必要参数 验证码";
            }

            if (checkResult.Length > 0)
            {
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }

            // Runs only after the signature, card number, mobile, Check_BindCard_In and verify
            // code have all passed.
            WeChatBindCardProc.WeChatBindCardAPP(out respInterface, reqData,tt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInterface);
            respJsonStr = respJsonStr.Replace(Environment.NewLine, "");
        }

      
      
        /// <summary>
        /// 提交二维码激活码
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitWeChatBindCode(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInterface = new CrmAppInterface();
            string checkResult = string.Empty;
            // 接口参数校验            
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                checkResult = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            ///开始反序列化传入对象，后台进行处理
            WechatActivateCode reqData = new WechatActivateCode();
            // Unlike the other handlers, the whole request body is parsed directly as
            // WechatActivateCode, with no envelope and no signature check. The instance created
            // above is replaced.
            reqData = JsonConvert.DeserializeObject<WechatActivateCode>(reqJsonStr);
            // A body that JsonConvert turns into null is the only case rejected here; no field of
            // the activation code is checked.
            if ((checkResult.Length == 0) && (reqData == null))
            {
                checkResult = "非法请求：缺少必要参数data";
            }
            if (checkResult.Length > 0)
            {
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            // Only the activation-code object is passed on; there is no envelope to forward.
            WeChatVipInfoProc.WeChatSubmitWeChatBindCode(out respInterface, reqData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInterface);
            respJsonStr = respJsonStr.Replace(Environment.NewLine, "");
        }



        /// <summary>
        /// 用户把reqJsonStr.Code发送给对应的小程序，用户打开报名二维码所在的小程序，然后就可以在小程序里发起模版消息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitFormID(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInterface = new CrmAppInterface();
            string checkResult = string.Empty;
            // 接口参数校验            
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                checkResult = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            ///开始反序列化传入对象，后台进行处理
            AppHtml5Interface tt = new AppHtml5Interface();
            tt = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WechatFormID reqData = null;
            if ((tt != null) && (tt.data != null))
            {
                // The form-ID payload comes from the envelope's data, but no signature is checked
                // for this request.
                reqData = JsonConvert.DeserializeObject<WechatFormID>(tt.data.ToString());
            }

            // Presence of the payload is the only check; its fields reach the processing class
            // unvalidated.
            if ((checkResult.Length == 0) && (reqData == null))
            {
                checkResult = "非法请求：缺少必要参数data";
            }
            if (checkResult.Length > 0)
            {
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            // Both the payload and the envelope go to WeChatSubmitFormID.
            WeChatVipInfoProc.WeChatSubmitFormID(out respInterface, reqData,tt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInterface);
            respJsonStr = respJsonStr.Replace(Environment.NewLine, "");
        }

        /// <summary>
        /// 图解访问服务器上传小票信息接口
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerPictureJifen(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInterface = new CrmAppInterface();
            string checkResult = string.Empty;
            // 接口参数校验            
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                checkResult = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            ///开始反序列化传入对象，后台进行处理
            AppHtml5Interface tt = new AppHtml5Interface();
            tt = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatPictureJifen_P reqData = null;
            if ((tt != null) && (tt.data != null))
            {
                // Parses the receipt-picture points payload; this handler checks no signature.
                reqData = JsonConvert.DeserializeObject<WeChatPictureJifen_P>(tt.data.ToString());
            }

            if ((checkResult.Length == 0) && (reqData == null))
            {
                checkResult = "非法请求：缺少必要参数data";
            }
            // Only an hyid of exactly 0 is rejected; any other value passes on to processing.
            if ((checkResult.Length == 0) && (reqData.hyid == 0))
            {
                checkResult = "非法请求：缺少必要参数 会员ID";
            }
       
            if (checkResult.Length > 0)
            {
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            // Receives the payload and the envelope once the payload is present and hyid is
            // non-zero.
            WeChatVipCalcRSaleBillCent.WeChatPictureJifen(out respInterface, reqData,tt);
           
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInterface);
            respJsonStr = respJsonStr.Replace(Environment.NewLine, "");
        }
  



        /// <summary>
        /// 获取路径
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetPath(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInterface = new CrmAppInterface();
            string checkResult = string.Empty;
            // 接口参数校验            
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                checkResult = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            ///开始反序列化传入对象，后台进行处理
            AppHtml5Interface tt = new AppHtml5Interface();
            // Only the envelope is parsed; no data payload is decoded for this request.
            tt = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (checkResult.Length > 0)
            {
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }

            // Passes the envelope and the constant 1 to WeChatGetPath; nothing from a payload is
            // involved.
            WeChatVipInfoProc.WeChatGetPath(out respInterface,tt,1);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInterface);
            respJsonStr = respJsonStr.Replace(Environment.NewLine, "");
        }


        /// <summary>
        /// 积分上传-扫描外部二维码
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void VipCalcRSaleBillCent(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInterface = new CrmAppInterface();
            string checkResult = string.Empty;
            // 接口参数校验            
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                checkResult = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            ///开始反序列化传入对象，后台进行处理
            AppHtml5Interface tt = new AppHtml5Interface();
            tt = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatSaleBillQrCodeInfo reqData = null;
            if ((tt != null) && (tt.data != null))
            {
                // Parses the payload holding the external QR code to be credited.
                reqData = JsonConvert.DeserializeObject<WeChatSaleBillQrCodeInfo>(tt.data.ToString());
            }

            if ((checkResult.Length == 0) && (reqData == null))
            {
                checkResult = "非法请求：缺少必要参数data";
            }

            if (checkResult.Length == 0)
            {
                // The signature is checked before the QR code field, so an unsigned request fails
                // with the signature message even if the code is missing too.
                bool boolrty = CrmPubUtils.CheckSign(reqData, tt.timestamp, tt.sign, out checkResult);
                if (!boolrty)
                {
                    checkResult = "签名失败";
                }
            }

            // The QR code must be non-empty; its content is not examined here.
            if ((checkResult.Length == 0) && (reqData.qrCode == null || reqData.qrCode.Length == 0))
            {
                checkResult = "非法请求：缺少必要参数 二维码";
            }

            if (checkResult.Length > 0)
            {
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            // Called through its full namespace-qualified name, with the validated QR data and the
            // envelope.
            CRMAppServerProc.src.Crm.Server.WeChatSDProc.VipCalcRSaleBillCent(out respInterface, reqData,tt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInterface);
            respJsonStr = respJsonStr.Replace(Environment.NewLine, "");
        }

        /// <summary>
        /// (消费者小程序)查看积分申请流水
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetPicturePointChange(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInterface = new CrmAppInterface();
            string checkResult = string.Empty;
            // 接口参数校验            
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                checkResult = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            ///开始反序列化传入对象，后台进行处理
            AppHtml5Interface tt = new AppHtml5Interface();
            tt = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatConditionOfYearMonthCent reqData = null;
            if ((tt != null) && (tt.data != null))
            {
                // Parses the month condition for listing points applications.
                reqData = JsonConvert.DeserializeObject<WeChatConditionOfYearMonthCent>(tt.data.ToString());
            }

            if ((checkResult.Length == 0) && (reqData == null))
            {
                checkResult = "非法请求：缺少必要参数data";
            }

            if (checkResult.Length == 0)
            {
                // Signature failure is reported before the month field is looked at.
                bool boolrty = CrmPubUtils.CheckSign(reqData, tt.timestamp, tt.sign, out checkResult);
                if (!boolrty)
                {
                    checkResult = "签名失败";
                }
            }

            // The month must be non-empty; its format is not checked here.
            if ((checkResult.Length == 0) && (reqData.yearmonth == null || reqData.yearmonth.Length == 0))
            {
                checkResult = "非法请求：缺少必要参数 月份";
            }

            if (checkResult.Length > 0)
            {
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            // The validated month condition and the envelope go to WeChatGetPicturePointChange.
            WeChatVipCalcRSaleBillCent.WeChatGetPicturePointChange(out respInterface, reqData,tt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInterface);
            respJsonStr = respJsonStr.Replace(Environment.NewLine, "");
        }


        /// <summary>
        /// (消费者小程序)小票积分确认(点餐印章)
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerVipConfirmPicturePointDZYZ(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInterface = new CrmAppInterface();
            string checkResult = string.Empty;
            // 接口参数校验            
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                checkResult = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            ///开始反序列化传入对象，后台进行处理
            AppHtml5Interface tt = new AppHtml5Interface();
            tt = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatConfirmJifenDzyz_P reqData = null;
            if ((tt != null) && (tt.data != null))
            {
                // Parses the confirmation payload for a receipt points application.
                reqData = JsonConvert.DeserializeObject<WeChatConfirmJifenDzyz_P>(tt.data.ToString());
            }

            if ((checkResult.Length == 0) && (reqData == null))
            {
                checkResult = "非法请求：缺少必要参数data";
            }

            if (checkResult.Length == 0)
            {
                bool boolrty = CrmPubUtils.CheckSign(reqData, tt.timestamp, tt.sign, out checkResult);
                if (!boolrty)
                {
                    checkResult = "签名失败";
                }
            }

            // billid and clientType must both be positive, and yzToken non-empty. They are tested
            // in that order, and only the first failure is reported.
            if ((checkResult.Length == 0) && (reqData.billid <= 0 ))
            {
                checkResult = "非法请求：缺少必要参数，积分上传数据编号";
            }

            if ((checkResult.Length == 0) && (reqData.clientType <= 0))
            {
                checkResult = "非法请求：：缺少必要参数，户端类型";
            }

            // string.IsNullOrEmpty covers both null and "" in one test.
            if ((checkResult.Length == 0) && (string.IsNullOrEmpty(reqData.yzToken)))
            {
                checkResult = "非法请求：缺少必要参数,印章认证Token";
            }

            if (checkResult.Length > 0)
            {
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            // Reached only with a signed payload whose billid and clientType are positive and
            // whose yzToken is present.
            WeChatVipCalcRSaleBillCent.WeChatVipConfirmJifen_DZYZ(out respInterface, reqData,tt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInterface);
            respJsonStr = respJsonStr.Replace(Environment.NewLine, "");
        }



        /// <summary>
        /// (消费者小程序)查看积分申请流水
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetbaiduPicturePointChange(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInterface = new CrmAppInterface();
            string checkResult = string.Empty;
            // 接口参数校验            
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                checkResult = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            ///开始反序列化传入对象，后台进行处理
            AppHtml5Interface tt = new AppHtml5Interface();
            tt = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatConditionOfYearMonthCent reqData = null;
            if ((tt != null) && (tt.data != null))
            {
                // Uses the same month condition type and the same checks as the other
                // points-listing handler; only the processing method it calls differs.
                reqData = JsonConvert.DeserializeObject<WeChatConditionOfYearMonthCent>(tt.data.ToString());
            }

            if ((checkResult.Length == 0) && (reqData == null))
            {
                checkResult = "非法请求：缺少必要参数data";
            }

            if (checkResult.Length == 0)
            {
                bool boolrty = CrmPubUtils.CheckSign(reqData, tt.timestamp, tt.sign, out checkResult);
                if (!boolrty)
                {
                    checkResult = "签名失败";
                }
            }

            // The month must be present, as in the other listing handler.
            if ((checkResult.Length == 0) && (reqData.yearmonth == null || reqData.yearmonth.Length == 0))
            {
                checkResult = "非法请求：缺少必要参数 月份";
            }

            if (checkResult.Length > 0)
            {
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            // Sends the validated condition to WeChatGetPicturebaiduPointChange rather than
            // WeChatGetPicturePointChange.
            WeChatVipCalcRSaleBillCent.WeChatGetPicturebaiduPointChange(out respInterface, reqData,tt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInterface);
            respJsonStr = respJsonStr.Replace(Environment.NewLine, "");
        }
        /// <summary>
        /// (消费者小程序)查看积分申请流水---删除
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerDeletePicturePointChange(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInterface = new CrmAppInterface();
            string checkResult = string.Empty;
            // 接口参数校验            
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                checkResult = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            ///开始反序列化传入对象，后台进行处理
            AppHtml5Interface tt = new AppHtml5Interface();
            tt = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatConditionOfYearMonthCentDelete reqData = null;
            if ((tt != null) && (tt.data != null))
            {
                // Parses the delete condition, whose jlbh is the record number checked below.
                reqData = JsonConvert.DeserializeObject<WeChatConditionOfYearMonthCentDelete>(tt.data.ToString());
            }

            if ((checkResult.Length == 0) && (reqData == null))
            {
                checkResult = "非法请求：缺少必要参数data";
            }

            if (checkResult.Length == 0)
            {
                // The delete request must pass the signature check before its record number is
                // examined.
                bool boolrty = CrmPubUtils.CheckSign(reqData, tt.timestamp, tt.sign, out checkResult);
                if (!boolrty)
                {
                    checkResult = "签名失败";
                }
            }

            // jlbh must be positive. Zero, a negative value or an absent field (which leaves the
            // default of 0) are all rejected.
            if ((checkResult.Length == 0) && (reqData.jlbh <= 0 ))
            {
                checkResult = "非法请求：缺少必要参数 月份";
            }

            if (checkResult.Length > 0)
            {
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            // Deletion is attempted only for a signed request with a positive jlbh.
            WeChatVipCalcRSaleBillCent.WeChatDeletePicturePointChange(out respInterface, reqData,tt);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInterface);
            respJsonStr = respJsonStr.Replace(Environment.NewLine, "");
        }


        /// <summary>
        /// (消费者小程序)获取小票规则List
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetSellGameBillRule(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInterface = new CrmAppInterface();
            string checkResult = string.Empty;
            // 接口参数校验            
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                checkResult = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            ///开始反序列化传入对象，后台进行处理
            AppHtml5Interface tt = new AppHtml5Interface();
            tt = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatSellGameStore reqData = null;
            if ((tt != null) && (tt.data != null))
            {
                // When data is absent, reqData stays null and is passed on as is; this handler
                // checks neither the payload nor a signature.
                reqData = JsonConvert.DeserializeObject<WeChatSellGameStore>(tt.data.ToString());
            }
        
            if (checkResult.Length > 0)
            {
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            // The envelope comes first in the argument list, followed by the possibly null store
            // condition.
            WeChatSellGameProc.WeChatGetSellGameRule(out respInterface, tt, reqData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInterface);
            respJsonStr = respJsonStr.Replace(Environment.NewLine, "");
        }

        /// <summary>
        /// (消费者小程序)获取小票规则List
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetSellGameBillRuleById(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface respInterface = new CrmAppInterface();
            string checkResult = string.Empty;
            // 接口参数校验            
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                checkResult = "非法请求：缺少必要参数";
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }
            ///开始反序列化传入对象，后台进行处理
            AppHtml5Interface tt = new AppHtml5Interface();
            tt = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            GetSellGameBillRuleByIdParam reqData = null;
            if ((tt != null) && (tt.data != null))
            {
                // Parses the payload whose rpt field carries the receipt text used to look up
                // rules.
                reqData = JsonConvert.DeserializeObject<GetSellGameBillRuleByIdParam>(tt.data.ToString());
            }

            // A missing payload and an empty rpt both produce the same 消费小票信息 message. The null
            // test comes first, so rpt is read only on a non-null reqData.
            if ((checkResult.Length == 0) && (reqData == null || string.IsNullOrEmpty(reqData.rpt)))
            {
                checkResult = "非法请求：缺少必要参数 消费小票信息";
            }

            if (checkResult.Length > 0)
            {
                respJsonStr = this.SpellFailJson(2, checkResult);
                return;
            }

            // Receives the envelope and a payload known to have a non-empty rpt.
            WeChatSellGameProc.WeChatGetSellGameRuleById(out respInterface, tt, reqData);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(respInterface);
            respJsonStr = respJsonStr.Replace(Environment.NewLine, "");
        }
        #endregion


        #endregion


    }
}
