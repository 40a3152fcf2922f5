using System;
using System.Web;
using BFLogFactory;
using CRMAppServerProc;
using System.Data.SqlClient;
using Newtonsoft.Json;
using CRMAppServerProc.src.Crm;
using CRMAppServerProc.src.Crm.Server;

namespace BravaLia.Crm.AppServer.Web
{
    public partial class WXHandler : IHttpHandler
    {
        /// <summary>
        /// 拼接没有data数据
        /// </summary>
        /// <param name="failType">1,sys 其他,api</param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private string SpellFailJson(int failType, string msg)
        {
            // Builds a response that has status flags, a timestamp and a message but no data
            // payload. A failType of 1 sets sysStatus, and any other value sets apiStatus. Every
            // caller in this file passes 2, so all of its failures come back with apiStatus 1.
            CrmAppInterface dataObject = new CrmAppInterface();
            // The timestamp comes from the server clock at the moment of failure, through
            // CrmEnCryptUtils.ConvertDateTimeInt. It does not depend on the timestamp the request
            // carried.
            dataObject.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);
            if (failType == 1)
                dataObject.sysStatus = 1;
            else
                dataObject.apiStatus = 1;
            dataObject.info = msg;
            // Uses the same serializer and the same CR-LF stripping as every success path, so
            // clients parse failures and successes the same way.
            return CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }
       
        /// <summary>
        /// 获取停车费减免信息
        /// </summary>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetParkDiscountRuleNew(string reqJsonStr, out string respJsonStr)
        {
            // Validates a parking-discount request and returns the fee, with reductions, computed
            // by WeChatParkProcNew. WeChatServerGetParkPay calls the same processor method, but
            // unlike that handler this one does not require carNo.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            // An absent or empty body is answered at once with the missing-parameter message;
            // nothing is deserialized.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = new AppHtml5Interface();
            // Malformed JSON makes JsonConvert throw. There is no catch in this method, so that
            // exception propagates out of it rather than becoming a failure response.
            param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatCarNo data = null;
            if (param != null && param.data != null)
            {
                // The envelope's data member holds the nested payload, and its string form is
                // deserialized a second time into the typed WeChatCarNo.
                data = JsonConvert.DeserializeObject<WeChatCarNo>(param.data.ToString());
            }
            // A null envelope also ends here, because data stays null whenever param or param.data
            // is null. This keeps the signature step below from dereferencing a null param.
            if (errMsg.Length == 0 && data == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                // The signature is checked over the typed data object together with the envelope's
                // timestamp and sign. On false, the generic signature-failure text overwrites
                // whatever CheckSign wrote into errMsg. On true, the later errMsg.Length tests let
                // processing continue only if CheckSign left errMsg empty.
                bool bRet = CrmPubUtils.CheckSign(data, param.timestamp, param.sign, out errMsg);
                if (!bRet)
                {
                    errMsg = "签名失败";
                }
            }
            // Every earlier failure converges here, so the failure response is built in one place.
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            // The out argument replaces the instance created at the top of the method. The
            // processor receives both the typed data and the whole envelope, so it can read
            // envelope fields beyond data.
            WeChatParkProcNew.WeChatGetReduceParkingFeeNew(out dataObject, data, param);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }

        /// <summary>
        /// 查询停车缴费金额（车牌号的计费信息，由停车场系统计算，含减免）
        /// </summary>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetParkPay(string reqJsonStr, out string respJsonStr)
        {
            // Follows the same envelope and signature flow as the discount-rule handler and adds a
            // required car number, then makes the same WeChatParkProcNew call.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatCarNo data = null;
            if (param != null && param.data != null)
            {
                data = JsonConvert.DeserializeObject<WeChatCarNo>(param.data.ToString());
            }
            // errMsg is still empty at this point, so this test needs no guard. Each later step
            // tests errMsg.Length and is skipped once a message has been set.
            if (data == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            // Short-circuit evaluation runs CheckSign only when no message is set yet, which here
            // means data was found. So data and param are both non-null inside the call.
            if (errMsg.Length == 0 && !CrmPubUtils.CheckSign(data, param.timestamp, param.sign, out errMsg))
            {
                errMsg = "签名失败";
            }
            // Runs only after a successful signature check. For example, a correctly signed
            // request with data {carNo: ""} gets the missing-car-number message instead of a fee
            // lookup.
            if (errMsg.Length == 0 && string.IsNullOrEmpty(data.carNo))
            {
                errMsg = "非法请求：缺少必要参数 车牌号";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            WeChatParkProcNew.WeChatGetReduceParkingFeeNew(out dataObject, data, param);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }

        /// <summary>
        /// 提交停车缴费
        /// </summary>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitParkPay(string reqJsonStr, out string respJsonStr)
        {
            // Validates a parking-payment submission, whose data has the WeChatSubmitPark shape,
            // and passes it to WeChatParkProcNew.WeChatServerSubmitParkPay.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = new AppHtml5Interface();
            param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatSubmitPark data = null;
            if (param != null && param.data != null)
            {
                data = JsonConvert.DeserializeObject<WeChatSubmitPark>(param.data.ToString());
            }
            if (errMsg.Length == 0 && data == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(data, param.timestamp, param.sign, out errMsg);
                if (!bRet)
                {
                    errMsg = "签名失败";
                }
            }
            // carNo is passed through Convert.ToString before the emptiness test, so the check
            // applies to its string form rather than to the raw member.
            if (errMsg.Length==0&&string.IsNullOrEmpty(Convert.ToString(data.carNo)))
            {
                errMsg="非法请求：缺少必要参数 车牌号";
            }

            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            // Reached only with a signed request and a non-empty car number. The outcome of the
            // submission is whatever the processor puts into dataObject.
            WeChatParkProcNew.WeChatServerSubmitParkPay(out dataObject, data, param);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取停车记录
        /// </summary>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetParkRecord(string reqJsonStr, out string respJsonStr)
        {
            // Validates a parking-record query for one month. The data shape is the
            // WeChatParkrecord type nested in WeChatMyCarProc.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = new AppHtml5Interface();
            param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatMyCarProc.WeChatParkrecord data = null;
            if (param != null && param.data != null)
            {
                data = JsonConvert.DeserializeObject<WeChatMyCarProc.WeChatParkrecord>(param.data.ToString());
            }
            if (errMsg.Length == 0 && data == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(data, param.timestamp, param.sign, out errMsg);
                if (!bRet)
                {
                    errMsg = "签名失败";
                }
            }
            // yearmonth must be present and non-empty. Its format is not checked in this method.
            if (errMsg.Length==0&& (data.yearmonth==null||data.yearmonth.Length==0))
            {
                errMsg = "非法请求：缺少必要参数 月份";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            WeChatMyCarProc.WeChatGetParkRecord(out dataObject, data, param);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取可以购买的优惠卷列表--按类型排序
        /// </summary>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetBuyCouponRuleList(string reqJsonStr, out string respJsonStr)
        {
            // Lists the coupon rules that can be bought. The only requirements are a data object
            // and a valid signature; no individual field is checked.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = new AppHtml5Interface();
            param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetBuyRuleCondition data = null;
            if (param != null && param.data != null)
            {
                data = JsonConvert.DeserializeObject<WeChatGetBuyRuleCondition>(param.data.ToString());
            }
            if (errMsg.Length == 0 && data == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(data, param.timestamp, param.sign, out errMsg);
                if (!bRet)
                {
                    errMsg = "签名失败";
                }
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            // All selection of rules happens inside WeChatBuyCouponPayProc; this handler only
            // decides whether the request gets that far.
            WeChatBuyCouponPayProc.WeChatGetBuyCouponRuleList(out dataObject, data, param);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取可以购买的优惠卷列表--按类型排序
        /// </summary>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetBuyCouponRuleListNew(string reqJsonStr, out string respJsonStr)
        {
            // Validates exactly like WeChatServerGetBuyCouponRuleList over the same
            // WeChatGetBuyRuleCondition. The two differ only in which processor method they call.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = new AppHtml5Interface();
            param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetBuyRuleCondition data = null;
            if (param != null && param.data != null)
            {
                data = JsonConvert.DeserializeObject<WeChatGetBuyRuleCondition>(param.data.ToString());
            }
            if (errMsg.Length == 0 && data == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(data, param.timestamp, param.sign, out errMsg);
                if (!bRet)
                {
                    errMsg = "签名失败";
                }
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            WeChatBuyCouponPayProc.WeChatGetBuyCouponRuleListNew(out dataObject, data, param);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取可以购买的优惠卷列表--全部
        /// </summary>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetBuyCouponRuleListALL(string reqJsonStr, out string respJsonStr)
        {
            // A third handler that shares the WeChatGetBuyRuleCondition validation path; it
            // dispatches to WeChatGetBuyCouponRuleListALL.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = new AppHtml5Interface();
            param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetBuyRuleCondition data = null;
            if (param != null && param.data != null)
            {
                data = JsonConvert.DeserializeObject<WeChatGetBuyRuleCondition>(param.data.ToString());
            }
            if (errMsg.Length == 0 && data == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(data, param.timestamp, param.sign, out errMsg);
                if (!bRet)
                {
                    errMsg = "签名失败";
                }
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            WeChatBuyCouponPayProc.WeChatGetBuyCouponRuleListALL(out dataObject, data, param);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取套餐详细信息
        /// </summary>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetBuyCouponPackageDetail(string reqJsonStr, out string respJsonStr)
        {
            // Validates a package-detail request that uses WeChatGetBuyRuleDetailCondition. No
            // individual field is required, so even an empty JSON object that passes the signature
            // check reaches the processor.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = new AppHtml5Interface();
            param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetBuyRuleDetailCondition data = null;
            if (param != null && param.data != null)
            {
                data = JsonConvert.DeserializeObject<WeChatGetBuyRuleDetailCondition>(param.data.ToString());
            }
            if (errMsg.Length == 0 && data == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(data, param.timestamp, param.sign, out errMsg);
                if (!bRet)
                {
                    errMsg = "签名失败";
                }
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            // The handler name and the processor name differ here, so trace this endpoint by
            // WeChatGetBuyCouponPackageRuleDetail.
            WeChatBuyCouponPayProc.WeChatGetBuyCouponPackageRuleDetail(out dataObject, data, param);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取券详细信息
        /// </summary>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetBuyCouponDetailsOfRuleNew(string reqJsonStr, out string respJsonStr)
        {
            // Validates the same way as the package-detail handler and
            // WeChatServerGetBuyCouponDetailsOfRule. Only the processor call differs, here
            // WeChatGetBuyCouponRuleDetailNew.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = new AppHtml5Interface();
            param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetBuyRuleDetailCondition data = null;
            if (param != null && param.data != null)
            {
                data = JsonConvert.DeserializeObject<WeChatGetBuyRuleDetailCondition>(param.data.ToString());
            }
            if (errMsg.Length == 0 && data == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(data, param.timestamp, param.sign, out errMsg);
                if (!bRet)
                {
                    errMsg = "签名失败";
                }
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            WeChatBuyCouponPayProc.WeChatGetBuyCouponRuleDetailNew(out dataObject, data, param);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }

        /// <summary>
        /// 提交购买优惠卷的统一下单
        /// </summary>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitBuyCodeCouponUnifiedorder(string reqJsonStr, out string respJsonStr)
        {
            // Validates a coupon purchase order of type WeChatPayUnifiedOrderCondition before it
            // reaches WeChatSubmitBuyCodeCouponUnifiedorder. Quantity must be at least 1, and
            // totalMoney, couponMoney and billId must all be greater than zero.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = new AppHtml5Interface();
            param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatPayUnifiedOrderCondition data = null;
            if (param != null && param.data != null)
            {
                data = JsonConvert.DeserializeObject<WeChatPayUnifiedOrderCondition>(param.data.ToString());
            }
            if (errMsg.Length == 0 && data == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(data, param.timestamp, param.sign, out errMsg);
                if (!bRet)
                {
                    errMsg = "签名失败";
                }
            }
            // The amount checks run in a fixed order and only the first failure is reported. For
            // example, with quantity 2, totalMoney 0 and couponMoney 0, only the
            // transaction-amount message comes back, because the couponMoney test is skipped once
            // errMsg is set.
            if (errMsg.Length == 0 && data.quantity < 1)
            {
                errMsg = "非法请求：缺少必要参数 购买数量";
            }
            if (errMsg.Length == 0 && data.totalMoney <= 0)
            {
                errMsg = "非法请求：缺少必要参数 交易金额";
            }
            if (errMsg.Length == 0 && data.couponMoney <= 0)
            {
                errMsg = "非法请求：缺少必要参数 购买金额";
            }
            // A billId of zero or below is rejected, so every order that passes carries a positive
            // bill number.
            if (errMsg.Length == 0 && data.billId <= 0)
            {
                errMsg = "非法请求：缺少必要参数 活动单号";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            // Order creation itself happens in WeChatBuyCouponPayProc; this handler only applies
            // the checks above.
            WeChatBuyCouponPayProc.WeChatSubmitBuyCodeCouponUnifiedorder(out dataObject, data, param);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }

        /// <summary>
        /// 提交购买套餐的统一下单
        /// </summary>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitBuyCodeCouponPackageUnifiedorder(string reqJsonStr, out string respJsonStr)
        {
            // Uses the same WeChatPayUnifiedOrderCondition shape and the same four positivity
            // checks as the coupon order handlers, then calls
            // WeChatSubmitBuyCouponPackageUnifiedorder.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = new AppHtml5Interface();
            param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatPayUnifiedOrderCondition data = null;
            if (param != null && param.data != null)
            {
                data = JsonConvert.DeserializeObject<WeChatPayUnifiedOrderCondition>(param.data.ToString());
            }
            if (errMsg.Length == 0 && data == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(data, param.timestamp, param.sign, out errMsg);
                if (!bRet)
                {
                    errMsg = "签名失败";
                }
            }
            // Follows the same order: quantity, then totalMoney, couponMoney and billId. A request
            // that fails several of these gets only the first message.
            if (errMsg.Length == 0 && data.quantity < 1)
            {
                errMsg = "非法请求：缺少必要参数 购买数量";
            }
            if (errMsg.Length == 0 && data.totalMoney <= 0)
            {
                errMsg = "非法请求：缺少必要参数 交易金额";
            }
            if (errMsg.Length == 0 && data.couponMoney <= 0)
            {
                errMsg = "非法请求：缺少必要参数 购买金额";
            }
            if (errMsg.Length == 0 && data.billId <= 0)
            {
                errMsg = "非法请求：缺少必要参数 活动单号";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            WeChatBuyCouponPayProc.WeChatSubmitBuyCouponPackageUnifiedorder(out dataObject, data, param);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }
        /// <summary>
        /// 获取券详细信息
        /// </summary>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetBuyCouponDetailsOfRule(string reqJsonStr, out string respJsonStr)
        {
            // Looks up the details of a single coupon rule. It validates exactly like the New and
            // package variants and dispatches to WeChatGetBuyCouponRuleDetail.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = new AppHtml5Interface();
            param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatGetBuyRuleDetailCondition data = null;
            if (param != null && param.data != null)
            {
                data = JsonConvert.DeserializeObject<WeChatGetBuyRuleDetailCondition>(param.data.ToString());
            }
            if (errMsg.Length == 0 && data == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(data, param.timestamp, param.sign, out errMsg);
                if (!bRet)
                {
                    errMsg = "签名失败";
                }
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            WeChatBuyCouponPayProc.WeChatGetBuyCouponRuleDetail(out dataObject, data, param);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }
        /// <summary>
        /// 提交购买优惠卷的统一下单
        /// </summary>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitBuyCouponUnifiedorder(string reqJsonStr, out string respJsonStr)
        {
            // Applies the same checks as WeChatServerSubmitBuyCodeCouponUnifiedorder. The only
            // difference visible in this method is the processor it calls,
            // WeChatSubmitBuyCouponUnifiedorder.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = new AppHtml5Interface();
            param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatPayUnifiedOrderCondition data = null;
            if (param != null && param.data != null)
            {
                data = JsonConvert.DeserializeObject<WeChatPayUnifiedOrderCondition>(param.data.ToString());
            }
            if (errMsg.Length == 0 && data == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(data, param.timestamp, param.sign, out errMsg);
                if (!bRet)
                {
                    errMsg = "签名失败";
                }
            }
            if (errMsg.Length == 0 && data.quantity < 1)
            {
                errMsg = "非法请求：缺少必要参数 购买数量";
            }
            if (errMsg.Length == 0 && data.totalMoney <= 0)
            {
                errMsg = "非法请求：缺少必要参数 交易金额";
            }
            if (errMsg.Length == 0 && data.couponMoney <= 0)
            {
                errMsg = "非法请求：缺少必要参数 购买金额";
            }
            // For example, quantity 1, totalMoney 10, couponMoney 10 and billId 0 pass the first
            // three checks and fail here with the bill-number message.
            if (errMsg.Length == 0 && data.billId <= 0)
            {
                errMsg = "非法请求：缺少必要参数 活动单号";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            WeChatBuyCouponPayProc.WeChatSubmitBuyCouponUnifiedorder(out dataObject, data, param);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }

        /// <summary>
        /// 用于退款
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitBuyCouponRefundOrder(string reqJsonStr, out string respJsonStr)
        {
            // Validates a refund request of type WeChatPayReturncondition. A non-empty code, which
            // the message calls the payment order number, is the only required field.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = new AppHtml5Interface();
            param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatPayReturncondition data = null;
            if (param != null && param.data != null)
            {
                data = JsonConvert.DeserializeObject<WeChatPayReturncondition>(param.data.ToString());
            }
            if (errMsg.Length == 0 && data == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(data, param.timestamp, param.sign, out errMsg);
                if (!bRet)
                {
                    errMsg = "签名失败";
                }
            }

            // Checked after the signature, so an unsigned request gets the signature message even
            // when code is also missing.
            if (errMsg.Length == 0 && string.IsNullOrEmpty(data.code))
            {
                errMsg = "非法请求：缺少必要参数 支付单号";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            WeChatBuyCouponPayProc.WeChatSubmitBuyCouponOrderRefund(out dataObject, data, param);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取订单记录
        /// </summary>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitBuyCouponOrderRecords(string reqJsonStr, out string respJsonStr)
        {
            // Returns purchase order records. This request has no data object: only a non-null
            // envelope and a valid signature are needed, and the processor receives the envelope
            // alone.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = new AppHtml5Interface();
            param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // A null envelope is caught directly here, because there is no data step that would
            // catch it.
            if (param == null)
            {
                errMsg = "非法请求：缺少必要参数";
            }
            if (errMsg.Length == 0)
            {
                // The request carries no data object, so CheckSign gets string.Empty as its first
                // argument, together with the envelope's timestamp and sign.
                bool bRet = CrmPubUtils.CheckSign(string.Empty, param.timestamp, param.sign, out errMsg);
                if (!bRet)
                {
                    errMsg = "签名失败";
                }
            }

            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            WeChatBuyCouponPayProc.WeChatGetBuyOrderRecords(out dataObject, param);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }

        /// <summary>
        /// 校验微信下单是否成功
        /// </summary>
        /// <param name="respJsonStr"></param>
        private void WeChatServerCheckPayOrder(string reqJsonStr, out string respJsonStr)
        {
            // Checks whether a WeChat payment order succeeded. The data has the
            // WeChatPaySuccessCondition shape, and its code must be non-empty.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = new AppHtml5Interface();
            param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatPaySuccessCondition data = null;
            if (param != null && param.data != null)
            {
                data = JsonConvert.DeserializeObject<WeChatPaySuccessCondition>(param.data.ToString());
            }
            if (errMsg.Length == 0 && data == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(data, param.timestamp, param.sign, out errMsg);
                if (!bRet)
                {
                    errMsg = "签名失败";
                }
            }
            // Same required-code rule as the refund handler, and likewise applied only after a
            // successful signature check.
            if (errMsg.Length == 0 && string.IsNullOrEmpty(data.code))
            {
                errMsg = "非法请求：缺少必要参数 支付单号";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            WeChatBuyCouponPayProc.WeChatCheckOrderPay(out dataObject, data, param);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }

        /// <summary>
        /// 积分支付规则
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerCentPayRule(string reqJsonStr, out string respJsonStr)
        {
            // Validates a point-payment rule query of type WeChatJFZFSRCH and passes it to
            // WeChatMyCarProc.WeChatCentPayRule. VipType, StoreId and HYID must all be greater
            // than zero.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = new AppHtml5Interface();
            param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatJFZFSRCH data = null;
            if (param != null && param.data != null)
            {
                data = JsonConvert.DeserializeObject<WeChatJFZFSRCH>(param.data.ToString());
            }
            if (errMsg.Length == 0 && data == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(data, param.timestamp, param.sign, out errMsg);
                if (!bRet)
                {
                    errMsg = "签名失败";
                }
            }
            // The checks run VipType, then StoreId, then HYID. For example, VipType 3, StoreId 0
            // and HYID 0 report only the store message.
            if (errMsg.Length == 0 && data.VipType <= 0)
            {
                errMsg = "非法请求：缺少必要参数 卡类型";
            }
            if (errMsg.Length == 0 && data.StoreId <= 0)
            {
                errMsg = "非法请求：缺少必要参数 门店ID";
            }
            if (errMsg.Length == 0 && data.HYID <= 0)
            {
                errMsg = "非法请求：缺少必要参数 会员ID";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            WeChatMyCarProc.WeChatCentPayRule(out dataObject, data, param);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }
        /// <summary>
        /// 积分支付规则
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerCentPayRuleLs(string reqJsonStr, out string respJsonStr)
        {
            // Validates exactly like WeChatServerCentPayRule, with the same data type and the same
            // three positivity checks. It differs only in calling WeChatCentPayRuleLs.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = new AppHtml5Interface();
            param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatJFZFSRCH data = null;
            if (param != null && param.data != null)
            {
                data = JsonConvert.DeserializeObject<WeChatJFZFSRCH>(param.data.ToString());
            }
            if (errMsg.Length == 0 && data == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(data, param.timestamp, param.sign, out errMsg);
                if (!bRet)
                {
                    errMsg = "签名失败";
                }
            }
            if (errMsg.Length == 0 && data.VipType <= 0)
            {
                errMsg = "非法请求：缺少必要参数 卡类型";
            }
            if (errMsg.Length == 0 && data.StoreId <= 0)
            {
                errMsg = "非法请求：缺少必要参数 门店ID";
            }
            if (errMsg.Length == 0 && data.HYID <= 0)
            {
                errMsg = "非法请求：缺少必要参数 会员ID";
            }
            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            WeChatMyCarProc.WeChatCentPayRuleLs(out dataObject, data, param);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取单号
        /// </summary>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetPayNo(string reqJsonStr, out string respJsonStr)
        {
            // Obtains a number from WeChatBuyCouponProc.WeChatGetPayNo. As in the order-records
            // handler, the request has no data object, so only a non-null envelope and a valid
            // signature are needed.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = new AppHtml5Interface();
            param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            // A body holding the JSON literal null deserializes to null. Without this test, that
            // body would fail when param.timestamp is read.
            if (param == null)
            {
                errMsg = "非法请求：缺少必要参数";
            }
            if (errMsg.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(string.Empty, param.timestamp, param.sign, out errMsg);
                if (!bRet)
                {
                    errMsg = "签名失败";
                }
            }

            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            // This is the only handler in this file that uses WeChatBuyCouponProc rather than
            // WeChatBuyCouponPayProc.
            WeChatBuyCouponProc.WeChatGetPayNo(out dataObject, param);
             respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }

        /// <summary>
        /// 根据手机号查卡信
        /// </summary>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetCardListByUserInfo(string reqJsonStr, out string respJsonStr)
        {
            // Looks up a user's cards through WeChatBindCardProc, with GetCardListByUserInfo_Param
            // as the data shape. mobile is the one required field.
            respJsonStr = String.Empty;
            CrmAppInterface dataObject = new CrmAppInterface();
            string errMsg = String.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errMsg = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            AppHtml5Interface param = new AppHtml5Interface();
            param = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            GetCardListByUserInfo_Param data = null;
            if (param != null && param.data != null)
            {
                data = JsonConvert.DeserializeObject<GetCardListByUserInfo_Param>(param.data.ToString());
            }
            if (errMsg.Length == 0 && data == null)
            {
                errMsg = "非法请求：缺少必要参数data";
            }
            if (errMsg.Length == 0)
            {
                bool bRet = CrmPubUtils.CheckSign(data, param.timestamp, param.sign, out errMsg);
                if (!bRet)
                {
                    errMsg = "签名失败";
                }
            }
            // Only the presence of mobile is tested; its length and format are not checked in this
            // method.
            if (errMsg.Length == 0 && (data.mobile == null || data.mobile.Length == 0))
            {
                errMsg = "非法请求：缺少必要参数 手机号";
            }


            if (errMsg.Length > 0)
            {
                respJsonStr = SpellFailJson(2, errMsg);
                return;
            }
            WeChatBindCardProc.WeChatGetCardListByUserInfo(out dataObject, data, param);
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(dataObject).Replace("\r\n", "");
        }
    }
}
