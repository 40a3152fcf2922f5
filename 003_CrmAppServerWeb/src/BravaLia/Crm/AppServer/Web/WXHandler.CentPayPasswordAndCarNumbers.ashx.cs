/*
 * Turns a raw JSON request string into a one-line JSON response for a set of WeChat-facing
 * actions. Each method parses the string into an AppHtml5Interface envelope. Most then reparse the
 * envelope's data member into a typed condition, verify the signature with CrmPubUtils.CheckSign,
 * check required fields, and call a processing class. The others pass the envelope straight to
 * their processing class with no field or signature check. All checks share one strError string
 * and each runs only while it is still empty, so the first failure's message is what
 * SpellFailJson(2, ...) returns. On success the CrmAppInterface filled by the processor is
 * serialized into respJsonStr.
 */
using System;
using System.Web;
using System.Web.Services;
using BFLogFactory;
using Newtonsoft.Json;
using System.Web.Script.Serialization;

namespace BravaLia.Crm.AppServer.Web {
    public partial class WXHandler : IHttpHandler {

        //获取未生效卡券
        private void WeChatServerGetUnValidCouponRecords(string reqJsonStr, out string respJsonStr) {
            // The out parameter is set to empty first so that every return path leaves it
            // assigned; each path then overwrites it with either failure JSON or result JSON. This
            // method takes the unsigned path: no data member is parsed and no signature is
            // checked.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            // A null or zero-length body is rejected before any parsing. The same guard opens
            // every method in this file, and every rejection here uses failure code 2.
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            // The envelope built on the line above is replaced by the parse result. Malformed JSON
            // makes JsonConvert throw and nothing in this method catches it, so the exception
            // leaves the method. The JSON literal null yields a null envelope, which is forwarded
            // unchanged.
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            // WeChatVipInfoProc supplies the result through its out parameter, replacing the
            // instance created at the start. The result is not inspected here, so whatever the
            // processor returns is serialized as is.
            WeChatVipInfoProc.WeChatGetUnValidCouponRecords(out crmAppResultObj, htmlReqObj);
            // Json_ToShortDateString produces the response text. Replace then removes every \r\n
            // pair so a multi-line serialization collapses; a lone \n would stay in place.
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");
        }

        //提交微信取消未生效卡券
        private void WeChatServerSubmitUnValidCoupon(string reqJsonStr, out string respJsonStr) {
            // Signed path. The data member must parse into WeChatSubUnValidCouponCon, the
            // signature must check out, and billId must not be negative before WeChatVipInfoProc
            // is called.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            WeChatSubUnValidCouponCon WeChatRepCon = null;
            // The data member is turned back into text with ToString and parsed a second time into
            // the typed condition. A null envelope or a missing data member leaves the condition
            // null, and the next check reports that.
            if (htmlReqObj != null && htmlReqObj.data != null) {
                WeChatRepCon = JsonConvert.DeserializeObject<WeChatSubUnValidCouponCon>(htmlReqObj.data.ToString());
            }
            // Every check from here on is guarded by strError.Length == 0. After the first failure
            // the later checks are skipped, so that first message is the one returned.
            if (strError.Length == 0 && WeChatRepCon == null) {
                strError = "非法请求：缺少必要参数data";
            }
            if (strError.Length == 0) {
                // CheckSign gets the typed condition, not the raw text, plus the envelope's
                // timestamp and sign. When it returns false, whatever it wrote into strError is
                // replaced by the fixed signature-failure text, so the caller sees only that text.
                bool bSignValid = CrmPubUtils.CheckSign(WeChatRepCon, htmlReqObj.timestamp, htmlReqObj.sign, out strError);
                if (bSignValid == false) {
                    strError = "签名失败";
                }
            }
            // Only negative ids are rejected here, so a billId of 0 passes. The coupon-detail and
            // game-sale handlers below use <= 0 for their billId and reject 0.
            if (strError.Length == 0 && WeChatRepCon.billId < 0) {
                strError = "非法请求：缺少必要参数记录编号";
            }
            // This is the single exit for all validation failures, so no processing class is
            // reached unless every check above has passed.
            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            // The processor receives both the validated condition and the whole envelope, so it
            // can read envelope members that nothing here checked.
            WeChatVipInfoProc.WeChatSubmitUnValidCoupon(out crmAppResultObj, WeChatRepCon, htmlReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");

        }

        //获取领取的卡券信息
        private void WeChatServerGetReceiveCouponDetail(string reqJsonStr, out string respJsonStr) {
            // Signed path with four numeric checks on WeChatCouponDetailCon. The result comes from
            // WeChatReceiveCouponProc rather than from the VIP-info class used by the neighbouring
            // coupon handlers.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            WeChatCouponDetailCon WeChatRepCon = null;
            if (htmlReqObj != null && htmlReqObj.data != null) {
                WeChatRepCon = JsonConvert.DeserializeObject<WeChatCouponDetailCon>(htmlReqObj.data.ToString());
            }
            if (strError.Length == 0 && WeChatRepCon == null) {
                strError = "非法请求：缺少必要参数data";
            }
            if (strError.Length == 0) {
                bool bSignValid = CrmPubUtils.CheckSign(WeChatRepCon, htmlReqObj.timestamp, htmlReqObj.sign, out strError);
                if (bSignValid == false) {
                    strError = "签名失败";
                }
            }
            // billId and ruleId must be positive, while couponId and storeId only need to be
            // non-negative. For example, billId 5, couponId 0, ruleId 3 and storeId 0 pass all
            // four checks. ruleId 0 instead stops at the rule-number message, and the store check
            // is never reached.
            if (strError.Length == 0 && WeChatRepCon.billId <= 0) {
                strError = "非法请求：缺少必要参数 记录编号";
            }
            if (strError.Length == 0 && WeChatRepCon.couponId < 0) {
                strError = "非法请求：缺少必要参数 优惠券ID";
            }
            if (strError.Length == 0 && WeChatRepCon.ruleId <= 0) {
                strError = "非法请求：缺少必要参数 规则编号";
            }
            if (strError.Length == 0 && WeChatRepCon.storeId < 0) {
                strError = "非法请求：缺少必要参数 门店ID";
            }
            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            WeChatReceiveCouponProc.WeChatGetReceiveCouponDetail(out crmAppResultObj, WeChatRepCon, htmlReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");
        }

        //获取粉丝信息
        private void WeChatServerGetVipOrFansInfo(string reqJsonStr, out string respJsonStr) {
            // Unsigned path. No field of the envelope is examined here; the whole envelope goes to
            // WeChatVipInfoProc.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            // Same processing class as the first handler in this file, but a different method on
            // it.
            WeChatVipInfoProc.WeChatGetVipOrFansInfo(out crmAppResultObj, htmlReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");
        }

        //获取微信公众号二维码
        private void WeChatServerGetChildComponyCode(String reqJsonStr, out String respJsonStr) {
            // Signed path on WeChatGetChildComponyCon. Both storeId and publicId must be positive
            // before WeChatStoreInfoProc is called.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            WeChatGetChildComponyCon WeChatRepCon = null;
            if (htmlReqObj != null && htmlReqObj.data != null) {
                WeChatRepCon = JsonConvert.DeserializeObject<WeChatGetChildComponyCon>(htmlReqObj.data.ToString());
            }
            if (strError.Length == 0 && WeChatRepCon == null) {
                strError = "非法请求：缺少必要参数data";
            }
            if (strError.Length == 0) {
                bool bSignValid = CrmPubUtils.CheckSign(WeChatRepCon, htmlReqObj.timestamp, htmlReqObj.sign, out strError);
                if (bSignValid == false) {
                    strError = "签名失败";
                }
            }
            // For example, storeId 12 with publicId 0 clears the signature and store checks and
            // stops at publicId. The response then names publicId as the missing parameter.
            if (strError.Length == 0 && WeChatRepCon.storeId <= 0) {
                strError = "非法请求：缺少必要参数 门店id";
            }
            if (strError.Length == 0 && WeChatRepCon.publicId <= 0) {
                strError = "非法请求：缺少必要参数 publicId";
            }
            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            WeChatStoreInfoProc.WeChatGetChildComponyCode(out crmAppResultObj, WeChatRepCon, htmlReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");
        }

        //查询卖游戏信息
        private void WeChatServerGetSaleGameSaleDetailbyRPT(string reqJsonStr, out string respJsonStr) {
            // Signed path on WeChatGetSaleDetailByRPT, with one field rule: billId must be
            // positive.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            WeChatGetSaleDetailByRPT WeChatRepCon = null;
            if (htmlReqObj != null && htmlReqObj.data != null) {
                WeChatRepCon = JsonConvert.DeserializeObject<WeChatGetSaleDetailByRPT>(htmlReqObj.data.ToString());
            }
            if (strError.Length == 0 && WeChatRepCon == null) {
                strError = "非法请求：缺少必要参数data";
            }
            if (strError.Length == 0) {
                bool bSignValid = CrmPubUtils.CheckSign(WeChatRepCon, htmlReqObj.timestamp, htmlReqObj.sign, out strError);
                if (bSignValid == false) {
                    strError = "签名失败";
                }
            }
            // Zero counts as missing here, unlike the non-negative rule in the cancel handler near
            // the top of the file.
            if (strError.Length == 0 && WeChatRepCon.billId <= 0) {
                strError = "非法请求：缺少必要参数 记录编号";
            }
            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            // WeChatSellGameProc also serves the sign-list handler further down, through a
            // different method.
            WeChatSellGameProc.WeChatGetSaleDetailbyRPT(out crmAppResultObj, WeChatRepCon, htmlReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");

        }

        //根据发票查询中奖信息
        private void WeChatServerGetCJNObyRPT(string reqJsonStr, out string respJsonStr) {
            // Only the presence of data and the signature are checked. No field of
            // WeChatGetCJNObyRPT is range-checked here, so any correctly signed condition reaches
            // WeChatLotteryProc.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            WeChatGetCJNObyRPT WeChatRepCon = null;
            if (htmlReqObj != null && htmlReqObj.data != null) {
                WeChatRepCon = JsonConvert.DeserializeObject<WeChatGetCJNObyRPT>(htmlReqObj.data.ToString());
            }
            if (strError.Length == 0 && WeChatRepCon == null) {
                strError = "非法请求：缺少必要参数data";
            }
            if (strError.Length == 0) {
                bool bSignValid = CrmPubUtils.CheckSign(WeChatRepCon, htmlReqObj.timestamp, htmlReqObj.sign, out strError);
                if (bSignValid == false) {
                    strError = "签名失败";
                }
            }
            // Reached with a non-empty strError only for a missing data member or a failed
            // signature.
            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            WeChatLotteryProc.WeChatCJNObyRPT(out crmAppResultObj, WeChatRepCon, htmlReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");
        }

        //提交微信支付购买码
        private void WeChatServerSubmitBuyCodeCoupon(string reqJsonStr, out string respJsonStr) {
            // Signed path with the most branching in the file. The rePay value of
            // WeChatPayCondition decides which other fields are required.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            WeChatPayCondition WeChatRepCon = null;
            if (htmlReqObj != null && htmlReqObj.data != null) {
                WeChatRepCon = JsonConvert.DeserializeObject<WeChatPayCondition>(htmlReqObj.data.ToString());
            }
            if (strError.Length == 0 && WeChatRepCon == null) {
                strError = "非法请求：缺少必要参数data";
            }
            if (strError.Length == 0) {
                bool bSignValid = CrmPubUtils.CheckSign(WeChatRepCon, htmlReqObj.timestamp, htmlReqObj.sign, out strError);
                if (bSignValid == false) {
                    strError = "签名失败";
                }
            }
            // A negative rePay is rejected first. The values 0, 1 and 2 each select a
            // required-field set below. A value above 2 matches none of them, so only the
            // signature and this sign check apply.
            if (strError.Length == 0 && WeChatRepCon.rePay < 0) {
                strError = "非法请求：缺少必要参数 rePay";
            }
            // rePay 0 requires billId, storeId, code, totalMoney, timeStart and timeEnd, in that
            // order. For example, rePay 0, billId 7, storeId 3, code "A1" and totalMoney 0 fails
            // on the amount, and the time fields are never looked at.
            if (strError.Length == 0 && WeChatRepCon.rePay == 0) {
                if (strError.Length == 0 && WeChatRepCon.billId <= 0) {
                    strError = "非法请求：缺少必要参数 规则ID";
                }
                if (strError.Length == 0 && WeChatRepCon.storeId <= 0) {
                    strError = "非法请求：缺少必要参数 门店ID";
                }
                if (strError.Length == 0 && (WeChatRepCon.code == null || WeChatRepCon.code.Length <= 0)) {
                    strError = "非法请求：缺少必要参数 券编码";
                }
                // totalMoney must be strictly positive; zero and negative amounts both give the
                // amount message.
                if (strError.Length == 0 && WeChatRepCon.totalMoney <= 0) {
                    strError = "非法请求：缺少必要参数 金额";
                }
                // timeStart and timeEnd only need to be non-empty strings; their format and their
                // order relative to each other are not checked here.
                if (strError.Length == 0 && (WeChatRepCon.timeStart == null || WeChatRepCon.timeStart.Length <= 0)) {
                    strError = "非法请求：缺少必要参数 开始时间";
                }
                if (strError.Length == 0 && (WeChatRepCon.timeEnd == null || WeChatRepCon.timeEnd.Length <= 0)) {
                    strError = "非法请求：缺少必要参数 结束时间";
                }
            }
            // rePay 1 needs the coupon code plus a non-empty reFound. billId, storeId, the amount
            // and the times are not required in this branch. For example, code "A1" with an empty
            // reFound fails on reFound.
            if (strError.Length == 0 && WeChatRepCon.rePay == 1) {
                if (strError.Length == 0 && (WeChatRepCon.code == null || WeChatRepCon.code.Length <= 0)) {
                    strError = "非法请求：缺少必要参数 券编码";
                }
                if (strError.Length == 0 && (WeChatRepCon.reFound == null || WeChatRepCon.reFound.Length <= 0)) {
                    strError = "非法请求：缺少必要参数 reFound";
                }
            }
            // rePay 2 needs only a non-empty coupon code.
            if (strError.Length == 0 && WeChatRepCon.rePay == 2) {
                if (strError.Length == 0 && (WeChatRepCon.code == null || WeChatRepCon.code.Length <= 0)) {
                    strError = "非法请求：缺少必要参数 券编码";
                }
            }
            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            // The processor is reached through its fully qualified name; it gets the condition,
            // whose meaning depends on rePay, together with the envelope.
            CRMAppServerProc.src.Crm.Server.WeChatBuyCodeCouponProc.WeChatSubmitBuyCodeCoupon(out crmAppResultObj, WeChatRepCon, htmlReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");
        }

        //获取签到列表
        private void WeChatServerGetSignShowList(string reqJsonStr, out string respJsonStr) {
            // Unsigned path. The envelope goes to WeChatSellGameProc.WeChatGetSignList with no
            // field checked here.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            WeChatSellGameProc.WeChatGetSignList(out crmAppResultObj, htmlReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");
        }

        //微信检查是否设置赠送积分密码
        private void WeChatServerGetIsSetCentPayPsw(string reqJsonStr, out string respJsonStr) {
            // Unsigned path. The envelope goes to WeChatGiftByCentProc with no field checked here.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            WeChatGiftByCentProc.WeChatGetIsSetCentPayPsw(out crmAppResultObj, htmlReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");
        }

        //微信校验赠送积分密码       
        private void WeChatServerSubmitCentPayPswVerify(string reqJsonStr, out string respJsonStr) {
            // Signed path on WeChatSubmitCentPayPswCon with a non-empty psw. The set-password
            // handler below uses the same condition type but a different processing class.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            WeChatSubmitCentPayPswCon WeChatRepCon = null;
            if (htmlReqObj != null && htmlReqObj.data != null) {
                WeChatRepCon = JsonConvert.DeserializeObject<WeChatSubmitCentPayPswCon>(htmlReqObj.data.ToString());
            }
            if (strError.Length == 0 && WeChatRepCon == null) {
                strError = "非法请求：缺少必要参数data";
            }
            if (strError.Length == 0) {
                bool bSignValid = CrmPubUtils.CheckSign(WeChatRepCon, htmlReqObj.timestamp, htmlReqObj.sign, out strError);
                if (bSignValid == false) {
                    strError = "签名失败";
                }
            }
            // Only emptiness is tested. No length or character rule is applied to psw in this
            // method.
            if (strError.Length == 0 && (WeChatRepCon.psw == null || WeChatRepCon.psw.Length <= 0)) {
                strError = "非法请求：缺少必要参数 密码";
            }
            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            // WeChatGiftByCentProc handles this call, the same class used by the is-set and
            // validity lookups.
            WeChatGiftByCentProc.WeChatSubmitCentPayPswVerify(out crmAppResultObj, WeChatRepCon, htmlReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");

        }

        //微信发送赠送密码验证码
        private void WeChatServerSubmitCentPaySendVerifyCode(string reqJsonStr, out string respJsonStr) {
            // Unsigned path. It calls WeChatCouponByCentProc.WeChatGetCouponByCentVerifyCode, the
            // same processing method that WeChatServerGetCouponByCentVerifyCode calls further
            // down.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            WeChatCouponByCentProc.WeChatGetCouponByCentVerifyCode(out crmAppResultObj, htmlReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");
        }

        //微信设置赠送积分密码
        private void WeChatServerSubmitSetCentPayPsw(string reqJsonStr, out string respJsonStr) {
            // Signed path on WeChatSubmitCentPayPswCon. A non-empty psw is the only field rule.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            WeChatSubmitCentPayPswCon WeChatRepCon = null;
            if (htmlReqObj != null && htmlReqObj.data != null) {
                WeChatRepCon = JsonConvert.DeserializeObject<WeChatSubmitCentPayPswCon>(htmlReqObj.data.ToString());
            }
            if (strError.Length == 0 && WeChatRepCon == null) {
                strError = "非法请求：缺少必要参数data";
            }
            if (strError.Length == 0) {
                bool bSignValid = CrmPubUtils.CheckSign(WeChatRepCon, htmlReqObj.timestamp, htmlReqObj.sign, out strError);
                if (bSignValid == false) {
                    strError = "签名失败";
                }
            }
            if (strError.Length == 0 && (WeChatRepCon.psw == null || WeChatRepCon.psw.Length <= 0)) {
                strError = "非法请求：缺少必要参数 密码";
            }
            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            // Same condition type as the verify handler above, but processed by
            // WeChatBuyGiftCardProc instead of WeChatGiftByCentProc.
            WeChatBuyGiftCardProc.WeChatSubmitSetCentPayPsw(out crmAppResultObj, WeChatRepCon, htmlReqObj);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");
        }

        //微信修改赠送积分密码
        private void WeChatServerSubmitUpdateCentPayPsw(string reqJsonStr, out string respJsonStr) {
            // Signed path on WeChatSubmitUpdateCentPayPswCon. Both the old and the new password
            // must be present.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatSubmitUpdateCentPayPswCon WeChatRepCon = null;
            if (htmlReqObj != null && htmlReqObj.data != null) {
                WeChatRepCon = JsonConvert.DeserializeObject<WeChatSubmitUpdateCentPayPswCon>(htmlReqObj.data.ToString());
            }
            if (strError.Length == 0 && WeChatRepCon == null) {
                strError = "非法请求：缺少必要参数data";
            }
            if (strError.Length == 0) {
                bool bSignValid = CrmPubUtils.CheckSign(WeChatRepCon, htmlReqObj.timestamp, htmlReqObj.sign, out strError);
                if (bSignValid == false) {
                    strError = "签名失败";
                }
            }
            // The old password is checked before the new one. They are never compared with each
            // other here, so equal values go on to the processor. For example, oldpsw "123456"
            // with an empty psw fails on the new-password message.
            if (strError.Length == 0 && (WeChatRepCon.oldpsw == null || WeChatRepCon.oldpsw.Length <= 0)) {
                strError = "非法请求：缺少必要参数 原密码";
            }
            if (strError.Length == 0 && (WeChatRepCon.psw == null || WeChatRepCon.psw.Length <= 0)) {
                strError = "非法请求：缺少必要参数 密码";
            }
            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            // Handled by WeChatBuyGiftCardProc, the same class as the set-password call.
            WeChatBuyGiftCardProc.WeChatSubmitUpdateCentPayPsw(out crmAppResultObj, WeChatRepCon, htmlReqObj);

            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");
        }

        //微信完成积分赠送卡券校验
        private void WeChatServerGetCouponByCentVerifyCode(string reqJsonStr, out string respJsonStr) {
            // Unsigned path. The envelope goes to WeChatCouponByCentProc unchecked.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            WeChatCouponByCentProc.WeChatGetCouponByCentVerifyCode(out crmAppResultObj, htmlReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");
        }

        //微信获取导航轮播图
        private void WeChatServerGetNavSwapImg(string reqJsonStr, out string respJsonStr) {
            // Signed path on WeChatNavSwapCon. Both id and storeId must be positive.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);


            WeChatNavSwapCon WeChatRepCon = null;
            if (htmlReqObj != null && htmlReqObj.data != null) {
                WeChatRepCon = JsonConvert.DeserializeObject<WeChatNavSwapCon>(htmlReqObj.data.ToString());
            }
            if (strError.Length == 0 && WeChatRepCon == null) {
                strError = "非法请求：缺少必要参数data";
            }
            if (strError.Length == 0) {
                bool bSignValid = CrmPubUtils.CheckSign(WeChatRepCon, htmlReqObj.timestamp, htmlReqObj.sign, out strError);
                if (bSignValid == false) {
                    strError = "签名失败";
                }
            }
            // The id is checked first. For example, id 0 with storeId 0 returns only the
            // navigation-id message, because the store check is skipped once strError is set.
            if (strError.Length == 0 && WeChatRepCon.id <= 0) {
                strError = "非法请求：缺少必要参数 导航id";
            }
            if (strError.Length == 0 && WeChatRepCon.storeId <= 0) {
                strError = "非法请求：缺少必要参数 门店id";
            }
            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            // WeChatNavagationProc receives the validated condition and the envelope.
            WeChatNavagationProc.WeChatGetNavSwapImg(out crmAppResultObj, WeChatRepCon, htmlReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");
        }

        /// <summary>
        /// Unsigned path. The envelope goes to WeChatGiftByCentProc.WeChatGetCentPayPswValid with
        /// no field or signature check here.
        /// </summary>
        private void WeChatServerGetCentPayPswValid(string reqJsonStr, out string respJsonStr) {
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            WeChatGiftByCentProc.WeChatGetCentPayPswValid(out crmAppResultObj, htmlReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");
        }

        //获取微信查询我的车牌号
        private void WeChatServerGetMyCarNumber(string reqJsonStr,out string respJsonStr) {
            // Unsigned path. The envelope goes to WeChatMyCarProc with no field checked here.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            WeChatMyCarProc.WeChatGetMyCarNumber(out crmAppResultObj, htmlReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");
        } 

        //获取微信获取我的推荐记录
        private void WeChatServerGetMyRecoRecords(string reqJsonStr, out string respJsonStr) {
            // Signed path on WeChatGetMyRecoommand. A non-zero hyid is the only field rule.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            WeChatGetMyRecoommand WeChatRepCon = null;
            if (htmlReqObj != null && htmlReqObj.data != null) {
                WeChatRepCon = JsonConvert.DeserializeObject<WeChatGetMyRecoommand>(htmlReqObj.data.ToString());
            }

            if (strError.Length == 0 && WeChatRepCon == null) {
                strError = "非法请求：缺少必要参数data";
            }
            if (strError.Length == 0) {
                bool bSignValid = CrmPubUtils.CheckSign(WeChatRepCon, htmlReqObj.timestamp, htmlReqObj.sign, out strError);
                if (bSignValid == false) {
                    strError = "签名失败";
                }
            }
            // Only a hyid equal to 0 is rejected; a negative hyid passes, unlike the <= 0 tests
            // used for ids elsewhere in the file.
            if (strError.Length == 0 && WeChatRepCon.hyid == 0) {
                strError = "非法请求：缺少必要参数会员id  ";
            }

            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            // Processed by WechatGetMyRecoRecordsPro with both the condition and the envelope.
            WechatGetMyRecoRecordsPro.WeChatGetMyRecoRecords(out crmAppResultObj, WeChatRepCon, htmlReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");
        }


        //获取微信车牌通知
        private void WeChatServerGetCarNote(string reqJsonStr, out string respJsonStr) {
            // Unsigned path. The envelope goes to WeChatMyCarProc.WeChatGetCarNote unchecked.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);

            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            WeChatMyCarProc.WeChatGetCarNote(out crmAppResultObj, htmlReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");
        }

        //微信保存我的车牌号
        private void WeChatServerSubmitMyCarNumber(string reqJsonStr, out string respJsonStr) {
            // Signed path on WeChatUpdateMyCarInfo. carNumber must be 1 to 10 characters long
            // before WeChatMyCarProc stores it.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }


            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);



            WeChatUpdateMyCarInfo WeChatRepCon = null;
            if (htmlReqObj != null && htmlReqObj.data != null) {
                WeChatRepCon = JsonConvert.DeserializeObject<WeChatUpdateMyCarInfo>(htmlReqObj.data.ToString());
            }
            if (strError.Length == 0 && WeChatRepCon == null) {
                strError = "非法请求：缺少必要参数data";
            }
            if (strError.Length == 0) {
                bool bSignValid = CrmPubUtils.CheckSign(WeChatRepCon, htmlReqObj.timestamp, htmlReqObj.sign, out strError);
                if (bSignValid == false) {
                    strError = "签名失败";
                }
            }
            // An empty or null plate gives the missing-parameter message first.
            if (strError.Length == 0 && (WeChatRepCon.carNumber == null || WeChatRepCon.carNumber.Length <= 0)) {
                strError = "非法请求：缺少必要参数 车牌号";
            }
            // Length counts UTF-16 characters, so each Chinese character counts as one. A
            // 10-character plate passes, while an 11-character plate gives a failure message that
            // quotes the submitted plate.
            if (strError.Length == 0 && (WeChatRepCon.carNumber == null || WeChatRepCon.carNumber.Length > 10)) {
                strError = "保存车牌号：" + WeChatRepCon.carNumber + "失败";
            }
            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            WeChatMyCarProc.WeChatSubmitMyCarNumber(out crmAppResultObj, WeChatRepCon, htmlReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");
        }

        //微信修改我的车牌号
        private void WeChatServerUpdateMyCarNumber(string reqJsonStr, out string respJsonStr) {
            // Signed path on WeChatUpdateMyCarInfo2. It carries both the new plate, carNumber, and
            // the plate being replaced, oldcarNumber.
            respJsonStr = string.Empty;
            CrmAppInterface crmAppResultObj = new CrmAppInterface();
            String strError = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0) {
                strError = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, strError);
                return;
            }


            AppHtml5Interface htmlReqObj = new AppHtml5Interface();
            htmlReqObj = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);



            WeChatUpdateMyCarInfo2 WeChatRepCon = null;
            if (htmlReqObj != null && htmlReqObj.data != null) {
                WeChatRepCon = JsonConvert.DeserializeObject<WeChatUpdateMyCarInfo2>(htmlReqObj.data.ToString());
            }
            if (strError.Length == 0 && WeChatRepCon == null) {
                strError = "非法请求：缺少必要参数data";
            }
            if (strError.Length == 0) {
                bool bSignValid = CrmPubUtils.CheckSign(WeChatRepCon, htmlReqObj.timestamp, htmlReqObj.sign, out strError);
                if (bSignValid == false) {
                    strError = "签名失败";
                }
            }
            // The new plate is checked first, then the old one, so when both are empty only the
            // new-plate message is returned.
            if (strError.Length == 0 && (WeChatRepCon.carNumber == null || WeChatRepCon.carNumber.Length <= 0)) {
                strError = "非法请求：缺少必要参数 车牌号";
            }
            if (strError.Length == 0 && (WeChatRepCon.oldcarNumber == null || WeChatRepCon.oldcarNumber.Length <= 0)) {
                strError = "非法请求：缺少必要参数 旧车牌号";
            }
            // The 10-character limit in this method applies to oldcarNumber, and the failure
            // message quotes the old plate. carNumber is held only to the non-empty rule here.
            if (strError.Length == 0 && (WeChatRepCon.oldcarNumber == null || WeChatRepCon.oldcarNumber.Length > 10)) {
                strError = "保存车牌号：" + WeChatRepCon.oldcarNumber + "失败";
            }
            if (strError.Length > 0) {
                respJsonStr = SpellFailJson(2, strError);
                return;
            }

            // WeChatMyCarProc receives both plates in the condition together with the envelope.
            WeChatMyCarProc.WeChatUpdateMyCarNumber(out crmAppResultObj, WeChatRepCon, htmlReqObj);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(crmAppResultObj).Replace("\r\n", "");
        }
    }
}
