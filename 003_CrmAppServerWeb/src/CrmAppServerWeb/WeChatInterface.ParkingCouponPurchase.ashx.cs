/*
 * Each private method here handles one WeChat-side request for parking discounts, parking payment,
 * buying parking coupons, or checking member count-card balances. Every method follows the same
 * sequence: it deserializes the request string into an AppHtml5Interface envelope, deserializes
 * the envelope's data into a typed condition object, verifies the signature with
 * CrmPubUtils.CheckSign, and applies any field checks. It then passes both objects to
 * WeChatParkProcNew, WeChatBuyCouponPayProc or WeChatMyCarProc and serializes the CrmAppInterface
 * that call returns. One local Error string carries through these steps, and each check runs only
 * while it is empty, so only the first failure is reported. That failure goes through
 * SpellFailJson. No state is shared between calls.
 */
using System;
using System.Web;
using System.Web.Services;
using BravaLia.Crm.AppServer;
using System.Data.SqlClient;
using System.Web.Configuration;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Security.Cryptography;
using CRMAppServerProc.src.Crm.Server;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
namespace CrmAppServerWeb
{
    /// <summary>
    /// WeChatInterface 的摘要说明
    /// </summary>
    public partial class WeChatInterface : IHttpHandler
    {
        #region 公共方法
        /// <summary>
        /// Builds the error response that every handler below returns when validation fails.
        /// failType 1 sets sysStatus to 1 and any other value sets apiStatus to 1. All handlers in
        /// this file pass 2, so their failures always show up as business errors (apiStatus = 1)
        /// with msg in info. Example: SpellFailJson(2, "签名失败") gives a JSON object with apiStatus
        /// 1, the current timestamp and info "签名失败".
        /// </summary>
        private string SpellFailJson(int failType, string msg)
        {
            CrmAppInterface returnError = new CrmAppInterface();
            // The timestamp is the time the response is built, not a value taken from the request.
            returnError.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);//本次请求的时间
            // Only these two statuses are set here; the CrmAppInterface object supplies every
            // other field.
            if (failType == 1)
                returnError.sysStatus = 1;//1表示系统级错误
            else
                returnError.apiStatus = 1;//1表示接口业务错误
            returnError.info = msg;//描述信息
            // Removing CRLF pairs makes the serialized JSON a single line, which matches the
            // success path in every handler.
            return CrmAppServerPlatform.Json_ToShortDateString(returnError).Replace("\r\n", "");//对象转换为Json字符串
        }
        #endregion


        #region 测试Comet集成
        #region 停车类方法
        /// <summary>
        /// 此类适用于纯粹微信，当前这里传进去是一个json串有根据给定值的标准，计算出最大停车免费时长（分钟）
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetParkDiscountRuleNew(string reqJsonStr, out string respJsonStr)
        {
           
            // respJsonStr is an out parameter, so it has to be assigned before any return path.
            // This empty value is overwritten on every branch below.
            respJsonStr = string.Empty;
            // This instance is only a placeholder: on the success path the processing call
            // replaces it through its out parameter, and on the error path it is never used.
            CrmAppInterface returnError = new CrmAppInterface();
            string Error = string.Empty;//错误信息
            // A null or empty body is rejected before any parsing, so the deserializer never sees
            // an empty string.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                Error = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, Error);
            }
            else
            {
                //解析json字符串
                AppHtml5Interface html5Info = new AppHtml5Interface();
                // Newtonsoft throws on malformed JSON and nothing here catches it, so the
                // exception reaches the caller. A body that is the literal null gives html5Info =
                // null, and the guard below handles that.
                html5Info = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatCarNo obj = null;
                // Checking html5Info and its data first avoids a NullReferenceException. When
                // either is missing, obj stays null and the next check reports the missing data.
                if (html5Info != null && html5Info.data != null)
                {
                    //解析参数
                    obj = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatCarNo>(html5Info.data.ToString());
                }

                // The Error.Length == 0 guard keeps the first failure message. At this point Error
                // is still empty, so a null obj always produces the "缺少必要参数data" message.
                if (Error.Length == 0 && obj == null)
                {
                    Error = "非法请求：缺少必要参数data";
                }

                //验签
                if (Error.Length == 0)
                {
                    // The signature is checked over the parsed data object together with the
                    // envelope's timestamp and sign. CheckSign may write its own text into Error
                    // through the out parameter.
                    bool flag = CrmPubUtils.CheckSign(obj, html5Info.timestamp, html5Info.sign, out Error);
                    if (flag == false)
                    {
                        // When the check fails, any text that CheckSign put in Error is replaced
                        // with one fixed message, so the client sees the same reason for every
                        // signature failure.
                        Error = "签名失败";
                    }
                }

                // Every failure above (missing data, bad signature) leads to a single
                // SpellFailJson call with type 2.
                if (Error.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, Error);
                }
                else
                {
                    // The parking discount calculation is done by WeChatParkProcNew, which fills
                    // returnError with the response object. Both the parsed conditions and the
                    // envelope are passed on.
                    WeChatParkProcNew.WeChatGetReduceParkingFeeNew(out returnError, obj, html5Info);
                    // The processing result is serialized the same way as the error path in
                    // SpellFailJson, so success and failure responses have the same single-line
                    // format.
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(returnError).Replace("\r\n", "");
                }
            }
        }//查询停车卷类型 
        /// <summary>
        /// 提交停车缴费
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitParkPay(string reqJsonStr, out string respJsonStr)
        {
            // Same envelope, data and signature sequence as the discount query, but it parses
            // WeChatSubmitPark and adds a required parking-time check before submitting payment.
            respJsonStr = string.Empty;
            CrmAppInterface returnError = new CrmAppInterface();
            string Error = string.Empty;//错误信息
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                Error = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, Error);
            }
            else
            {
                //解析json字符串
                AppHtml5Interface html5Info = new AppHtml5Interface();
                html5Info = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatSubmitPark obj = null;
                if (html5Info != null && html5Info.data != null)
                {
                    //解析参数
                    obj = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatSubmitPark>(html5Info.data.ToString());
                }

                if (Error.Length == 0 && obj == null)
                {
                    Error = "非法请求：缺少必要参数data";
                }

                //验签
                if (Error.Length == 0)
                {
                    bool flag = CrmPubUtils.CheckSign(obj, html5Info.timestamp, html5Info.sign, out Error);
                    if (flag == false)
                    {
                        Error = "签名失败";
                    }
                }

                // This runs only after the signature passes, so obj is known to be non-null. The
                // check tests the text form of parkTime, so it rejects only a value whose
                // ToString() is null or empty.
                if (Error.Length == 0 && string.IsNullOrEmpty(obj.parkTime.ToString()))
                {
                    Error = "非法请求：缺少必要参数 停车时长";
                }

                if (Error.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, Error);
                }
                else
                {
                    // Payment submission is handed to WeChatParkProcNew.WeChatServerSubmitParkPay,
                    // which sets returnError through its out parameter.
                    WeChatParkProcNew.WeChatServerSubmitParkPay(out returnError, obj, html5Info);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(returnError).Replace("\r\n", "");
                }
            }
        }//确认支付停车费


        #endregion

        #region 微信端支付购买联商停车券相关接口,加了有效期算法

        /// <summary>
        /// 微信端商城联商停车券列表接口
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetBuyCouponRuleList(string reqJsonStr, out string respJsonStr)
        {
            // Returns the list of purchasable coupon rules. It parses WeChatGetBuyRuleCondition
            // and needs only a present data object and a valid signature; it checks no other
            // fields.
            respJsonStr = string.Empty;
            CrmAppInterface returnError = new CrmAppInterface();
            string Error = string.Empty;//错误信息
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                Error = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, Error);
            }
            else
            {
                //解析json字符串
                AppHtml5Interface html5Info = new AppHtml5Interface();
                html5Info = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatGetBuyRuleCondition obj = null;
                if (html5Info != null && html5Info.data != null)
                {
                    //解析参数
                    obj = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatGetBuyRuleCondition>(html5Info.data.ToString());
                }

                if (Error.Length == 0 && obj == null)
                {
                    Error = "非法请求：缺少必要参数data";
                }

                //验签
                if (Error.Length == 0)
                {
                    bool flag = CrmPubUtils.CheckSign(obj, html5Info.timestamp, html5Info.sign, out Error);
                    if (flag == false)
                    {
                        Error = "签名失败";
                    }
                }

                if (Error.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, Error);
                }
                else
                {
                    // The list lookup is done by
                    // WeChatBuyCouponPayProc.WeChatGetBuyCouponRuleList, and its result is
                    // serialized as the response.
                    WeChatBuyCouponPayProc.WeChatGetBuyCouponRuleList(out returnError, obj, html5Info);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(returnError).Replace("\r\n", "");
                }
            }
        }
        /// <summary>
        /// Identical validation to WeChatServerGetBuyCouponRuleList, using the same condition type.
        /// It differs only in the processing call it makes.
        /// </summary>
        private void WeChatServerGetBuyCouponRuleListNew(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface returnError = new CrmAppInterface();
            string Error = string.Empty;//错误信息
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                Error = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, Error);
            }
            else
            {
                //解析json字符串
                AppHtml5Interface html5Info = new AppHtml5Interface();
                html5Info = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatGetBuyRuleCondition obj = null;
                if (html5Info != null && html5Info.data != null)
                {
                    //解析参数
                    obj = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatGetBuyRuleCondition>(html5Info.data.ToString());
                }

                if (Error.Length == 0 && obj == null)
                {
                    Error = "非法请求：缺少必要参数data";
                }

                //验签
                if (Error.Length == 0)
                {
                    bool flag = CrmPubUtils.CheckSign(obj, html5Info.timestamp, html5Info.sign, out Error);
                    if (flag == false)
                    {
                        Error = "签名失败";
                    }
                }

                if (Error.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, Error);
                }
                else
                {
                    // This variant delegates to WeChatGetBuyCouponRuleListNew instead of
                    // WeChatGetBuyCouponRuleList.
                    WeChatBuyCouponPayProc.WeChatGetBuyCouponRuleListNew(out returnError, obj, html5Info);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(returnError).Replace("\r\n", "");
                }
            }
        }
        /// <summary>
        /// A third variant of the rule-list request with the same parsing and signature check on
        /// WeChatGetBuyRuleCondition.
        /// </summary>
        private void WeChatServerGetBuyCouponRuleListALL(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface returnError = new CrmAppInterface();
            string Error = string.Empty;//错误信息
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                Error = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, Error);
            }
            else
            {
                //解析json字符串
                AppHtml5Interface html5Info = new AppHtml5Interface();
                html5Info = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatGetBuyRuleCondition obj = null;
                if (html5Info != null && html5Info.data != null)
                {
                    //解析参数
                    obj = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatGetBuyRuleCondition>(html5Info.data.ToString());
                }

                if (Error.Length == 0 && obj == null)
                {
                    Error = "非法请求：缺少必要参数data";
                }

                //验签
                if (Error.Length == 0)
                {
                    bool flag = CrmPubUtils.CheckSign(obj, html5Info.timestamp, html5Info.sign, out Error);
                    if (flag == false)
                    {
                        Error = "签名失败";
                    }
                }

                if (Error.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, Error);
                }
                else
                {
                    // This variant delegates to WeChatGetBuyCouponRuleListALL, and the serialized
                    // result is sent back as is.
                    WeChatBuyCouponPayProc.WeChatGetBuyCouponRuleListALL(out returnError, obj, html5Info);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(returnError).Replace("\r\n", "");
                }
            }
        }

        /// <summary>
        /// Fetches details of a coupon package. It parses WeChatGetBuyRuleDetailCondition and
        /// applies only the data-presence and signature checks.
        /// </summary>
        private void WeChatServerGetBuyCouponPackageDetail(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface returnError = new CrmAppInterface();
            string Error = string.Empty;//错误信息
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                Error = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, Error);
            }
            else
            {
                //解析json字符串
                AppHtml5Interface html5Info = new AppHtml5Interface();
                html5Info = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatGetBuyRuleDetailCondition obj = null;
                if (html5Info != null && html5Info.data != null)
                {
                    //解析参数
                    obj = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatGetBuyRuleDetailCondition>(html5Info.data.ToString());
                }

                if (Error.Length == 0 && obj == null)
                {
                    Error = "非法请求：缺少必要参数data";
                }

                //验签
                if (Error.Length == 0)
                {
                    bool flag = CrmPubUtils.CheckSign(obj, html5Info.timestamp, html5Info.sign, out Error);
                    if (flag == false)
                    {
                        Error = "签名失败";
                    }
                }

                if (Error.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, Error);
                }
                else
                {
                    // The package detail lookup is done by
                    // WeChatBuyCouponPayProc.WeChatGetBuyCouponPackageRuleDetail.
                    WeChatBuyCouponPayProc.WeChatGetBuyCouponPackageRuleDetail(out returnError, obj, html5Info);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(returnError).Replace("\r\n", "");
                }
            }
        }
        /// <summary>
        /// Same detail-condition parsing and signature check as the package detail handler,
        /// delegating to the "New" rule-detail lookup.
        /// </summary>
        private void WeChatServerGetBuyCouponDetailsOfRuleNew(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface returnError = new CrmAppInterface();
            string Error = string.Empty;//错误信息
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                Error = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, Error);
            }
            else
            {
                //解析json字符串
                AppHtml5Interface html5Info = new AppHtml5Interface();
                html5Info = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatGetBuyRuleDetailCondition obj = null;
                if (html5Info != null && html5Info.data != null)
                {
                    //解析参数
                    obj = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatGetBuyRuleDetailCondition>(html5Info.data.ToString());
                }

                if (Error.Length == 0 && obj == null)
                {
                    Error = "非法请求：缺少必要参数data";
                }

                //验签
                if (Error.Length == 0)
                {
                    bool flag = CrmPubUtils.CheckSign(obj, html5Info.timestamp, html5Info.sign, out Error);
                    if (flag == false)
                    {
                        Error = "签名失败";
                    }
                }

                if (Error.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, Error);
                }
                else
                {
                    // The rule detail is produced by WeChatGetBuyCouponRuleDetailNew, and its
                    // response object is serialized without change.
                    WeChatBuyCouponPayProc.WeChatGetBuyCouponRuleDetailNew(out returnError, obj, html5Info);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(returnError).Replace("\r\n", "");
                }
            }
        }

        /// <summary>
        /// Creates a payment order for a coded coupon purchase. Beyond the signature, it requires
        /// four positive numeric fields on WeChatPayUnifiedOrderCondition; the member ID is not
        /// checked.
        /// </summary>
        private void WeChatServerSubmitBuyCodeCouponUnifiedorder(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface returnError = new CrmAppInterface();
            string Error = string.Empty;//错误信息
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                Error = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, Error);
            }
            else
            {
                //解析json字符串
                AppHtml5Interface html5Info = new AppHtml5Interface();
                html5Info = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatPayUnifiedOrderCondition obj = null;
                if (html5Info != null && html5Info.data != null)
                {
                    //解析参数
                    obj = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatPayUnifiedOrderCondition>(html5Info.data.ToString());
                }

                if (Error.Length == 0 && obj == null)
                {
                    Error = "非法请求：缺少必要参数data";
                }
                //验签
                if (Error.Length == 0)
                {
                    // obj is non-null here because the preceding null check would otherwise have
                    // set Error and skipped this block.
                    bool flag = CrmPubUtils.CheckSign(obj, html5Info.timestamp, html5Info.sign, out Error);
                    if (flag == false)
                    {
                        Error = "签名失败";
                    }
                }
                //这里会员ID允许传为空
                if (Error.Length == 0 && obj.quantity <= 0)
                {
                    // The numeric checks run in a fixed order: quantity, totalMoney, couponMoney,
                    // billId. Each needs a value above zero, so zero and negative values are both
                    // rejected.
                    Error = "非法请求：缺少必要参数 购买数量";
                }
                // Because every check is guarded by Error.Length == 0, only the first failing
                // field is reported. For example, quantity 0 and totalMoney 0 together return only
                // the quantity message.
                if (Error.Length == 0 && obj.totalMoney <= 0)
                {
                    Error = "非法请求：缺少必要参数 交易金额";
                }
                if (Error.Length == 0 && obj.couponMoney <= 0)
                {
                    Error = "非法请求：缺少必要参数 购买金额";
                }
                // billId must be positive as well. A request that reaches this point with billId 0
                // fails with the "活动单号" message even though all the amounts are valid.
                if (Error.Length == 0 && obj.billId <= 0)
                {
                    Error = "非法请求：缺少必要参数 活动单号";
                }
                if (Error.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, Error);
                }
                else
                {
                    // The validated order goes to WeChatSubmitBuyCodeCouponUnifiedorder, which
                    // builds the response in returnError.
                    WeChatBuyCouponPayProc.WeChatSubmitBuyCodeCouponUnifiedorder(out returnError, obj, html5Info);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(returnError).Replace("\r\n", "");
                }

            }

        }

        /// <summary>
        /// Uses the same WeChatPayUnifiedOrderCondition validation as the coded-coupon order
        /// (positive quantity, totalMoney, couponMoney and billId, member ID optional), but for a
        /// coupon package.
        /// </summary>
        private void WeChatServerSubmitBuyCodeCouponPackageUnifiedorder(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface returnError = new CrmAppInterface();
            string Error = string.Empty;//错误信息
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                Error = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, Error);
            }
            else
            {
                //解析json字符串
                AppHtml5Interface html5Info = new AppHtml5Interface();
                html5Info = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatPayUnifiedOrderCondition obj = null;
                if (html5Info != null && html5Info.data != null)
                {
                    //解析参数
                    obj = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatPayUnifiedOrderCondition>(html5Info.data.ToString());
                }

                if (Error.Length == 0 && obj == null)
                {
                    Error = "非法请求：缺少必要参数data";
                }
                //验签
                if (Error.Length == 0)
                {
                    bool flag = CrmPubUtils.CheckSign(obj, html5Info.timestamp, html5Info.sign, out Error);
                    if (flag == false)
                    {
                        Error = "签名失败";
                    }
                }
                //这里会员ID允许传为空
                if (Error.Length == 0 && obj.quantity <= 0)
                {
                    Error = "非法请求：缺少必要参数 购买数量";
                }
                if (Error.Length == 0 && obj.totalMoney <= 0)
                {
                    Error = "非法请求：缺少必要参数 交易金额";
                }
                if (Error.Length == 0 && obj.couponMoney <= 0)
                {
                    Error = "非法请求：缺少必要参数 购买金额";
                }
                if (Error.Length == 0 && obj.billId <= 0)
                {
                    Error = "非法请求：缺少必要参数 活动单号";
                }
                if (Error.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, Error);
                }
                else
                {
                    // Package orders go to WeChatSubmitBuyCouponPackageUnifiedorder, not to the
                    // coded-coupon method, even though the input checks are the same.
                    WeChatBuyCouponPayProc.WeChatSubmitBuyCouponPackageUnifiedorder(out returnError, obj, html5Info);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(returnError).Replace("\r\n", "");
                }
            }
        }
        /// <summary>
        /// Rule-detail request using WeChatGetBuyRuleDetailCondition, with the same data-presence
        /// and signature checks as the "New" detail handler.
        /// </summary>
        private void WeChatServerGetBuyCouponDetailsOfRule(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface returnError = new CrmAppInterface();
            string Error = string.Empty;//错误信息
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                Error = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, Error);
            }
            else
            {
                //解析json字符串
                AppHtml5Interface html5Info = new AppHtml5Interface();
                html5Info = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatGetBuyRuleDetailCondition obj = null;
                if (html5Info != null && html5Info.data != null)
                {
                    //解析参数
                    obj = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatGetBuyRuleDetailCondition>(html5Info.data.ToString());
                }

                if (Error.Length == 0 && obj == null)
                {
                    Error = "非法请求：缺少必要参数data";
                }

                //验签
                if (Error.Length == 0)
                {
                    bool flag = CrmPubUtils.CheckSign(obj, html5Info.timestamp, html5Info.sign, out Error);
                    if (flag == false)
                    {
                        Error = "签名失败";
                    }
                }

                if (Error.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, Error);
                }
                else
                {
                    // Delegates to WeChatGetBuyCouponRuleDetail, the non-"New" detail lookup.
                    WeChatBuyCouponPayProc.WeChatGetBuyCouponRuleDetail(out returnError, obj, html5Info);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(returnError).Replace("\r\n", "");
                }
            }
        }

        /// <summary>
        /// Creates a payment order for an ordinary coupon purchase, with the same four
        /// positive-value checks in the same order as the other unified-order handlers.
        /// </summary>
        private void WeChatServerSubmitBuyCouponUnifiedorder(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface returnError = new CrmAppInterface();
            string Error = string.Empty;//错误信息
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                Error = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, Error);
            }
            else
            {
                //解析json字符串
                AppHtml5Interface html5Info = new AppHtml5Interface();
                html5Info = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatPayUnifiedOrderCondition obj = null;
                if (html5Info != null && html5Info.data != null)
                {
                    //解析参数
                    obj = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatPayUnifiedOrderCondition>(html5Info.data.ToString());
                }

                if (Error.Length == 0 && obj == null)
                {
                    Error = "非法请求：缺少必要参数data";
                }
                //验签
                if (Error.Length == 0)
                {
                    // The signature covers the parsed order object, so it is checked before the
                    // amount fields are examined.
                    bool flag = CrmPubUtils.CheckSign(obj, html5Info.timestamp, html5Info.sign, out Error);
                    if (flag == false)
                    {
                        Error = "签名失败";
                    }
                }
                //这里会员ID允许传为空
                if (Error.Length == 0 && obj.quantity <= 0)
                {
                    Error = "非法请求：缺少必要参数 购买数量";
                }
                if (Error.Length == 0 && obj.totalMoney <= 0)
                {
                    Error = "非法请求：缺少必要参数 交易金额";
                }
                if (Error.Length == 0 && obj.couponMoney <= 0)
                {
                    Error = "非法请求：缺少必要参数 购买金额";
                }
                if (Error.Length == 0 && obj.billId <= 0)
                {
                    Error = "非法请求：缺少必要参数 活动单号";
                }
                if (Error.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, Error);
                }
                else
                {
                    // Ordinary coupon orders are handled by WeChatSubmitBuyCouponUnifiedorder.
                    WeChatBuyCouponPayProc.WeChatSubmitBuyCouponUnifiedorder(out returnError, obj, html5Info);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(returnError).Replace("\r\n", "");
                }

            }

        }
        /// <summary>
        /// Requests a refund for a coupon order. It parses WeChatPayReturncondition and, after the
        /// signature passes, requires a non-empty code.
        /// </summary>
        private void WeChatServerSubmitBuyCouponRefundOrder(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface returnError = new CrmAppInterface();
            string Error = string.Empty;//错误信息
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                Error = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, Error);
            }
            else
            {
                //解析json字符串
                AppHtml5Interface html5Info = new AppHtml5Interface();
                html5Info = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatPayReturncondition obj = null;
                if (html5Info != null && html5Info.data != null)
                {
                    //解析参数
                    obj = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatPayReturncondition>(html5Info.data.ToString());
                }

                if (Error.Length == 0 && obj == null)
                {
                    Error = "非法请求：缺少必要参数data";
                }
                //验签
                if (Error.Length == 0)
                {
                    bool flag = CrmPubUtils.CheckSign(obj, html5Info.timestamp, html5Info.sign, out Error);
                    if (flag == false)
                    {
                        Error = "签名失败";
                    }
                }
                // A null or empty code is rejected. Whitespace is not, because
                // string.IsNullOrEmpty accepts it.
                if (Error.Length == 0 && string.IsNullOrEmpty(obj.code))
                {
                    Error = "非法请求：缺少必要参数 支付单号";
                }
                if (Error.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, Error);
                }
                else
                {
                    // The refund is carried out by WeChatSubmitBuyCouponOrderRefund, which reports
                    // its outcome through returnError.
                    WeChatBuyCouponPayProc.WeChatSubmitBuyCouponOrderRefund(out returnError, obj, html5Info);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(returnError).Replace("\r\n", "");
                }
            }

        }
        /// <summary>
        /// Returns purchase order records. Unlike the other handlers, it passes the whole envelope
        /// on without parsing data, checking a signature, or validating any field.
        /// </summary>
        private void WeChatServerSubmitBuyCouponOrderRecords(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface returnError = new CrmAppInterface();
            string Error = string.Empty;//错误信息
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                Error = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, Error);
            }
            else
            {
                //解析json字符串
                AppHtml5Interface html5Info = new AppHtml5Interface();
                // html5Info is passed on exactly as deserialized, so if the body is the JSON
                // literal null, the processing call receives null.
                html5Info = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // Nothing after the initial empty check sets Error in this method, so this error
                // branch is never taken here.
                if (Error.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, Error);
                }
                else
                {
                    // WeChatGetBuyOrderRecords takes only the envelope, because this method builds
                    // no condition object.
                    WeChatBuyCouponPayProc.WeChatGetBuyOrderRecords(out returnError, html5Info);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(returnError).Replace("\r\n", "");
                }
            }

        }

        /// <summary>
        /// 微信购买停车券支付成功后检查要购买的订单的会员类型和门店ID
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerCheckPayOrder(string reqJsonStr, out string respJsonStr)
        {
            // Used after a coupon payment to check the order. It parses WeChatPaySuccessCondition
            // and requires a non-empty payment code once the signature passes.
            respJsonStr = string.Empty;
            CrmAppInterface returnError = new CrmAppInterface();
            string Error = string.Empty;//错误信息
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                Error = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, Error);
            }
            else
            {
                //解析json字符串
                AppHtml5Interface html5Info = new AppHtml5Interface();
                html5Info = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatPaySuccessCondition obj = null;
                if (html5Info != null && html5Info.data != null)
                {
                    //解析参数
                    obj = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatPaySuccessCondition>(html5Info.data.ToString());
                }

                if (Error.Length == 0 && obj == null)
                {
                    Error = "非法请求：缺少必要参数data";
                }

                //验签
                if (Error.Length == 0)
                {
                    bool flag = CrmPubUtils.CheckSign(obj, html5Info.timestamp, html5Info.sign, out Error);
                    if (flag == false)
                    {
                        Error = "签名失败";
                    }
                }

                // This is the same code check as in the refund handler: a null or empty code gets
                // the "支付单号" message.
                if (Error.Length == 0 && string.IsNullOrEmpty(obj.code))
                {
                    Error = "非法请求：缺少必要参数 支付单号";
                }

                if (Error.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, Error);
                }
                else
                {
                    // The order check is done by WeChatCheckOrderPay, and its response object is
                    // serialized as the reply.
                    WeChatBuyCouponPayProc.WeChatCheckOrderPay(out returnError, obj, html5Info);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(returnError).Replace("\r\n", "");
                }
            }
        }


        #endregion

        #region 微信端计次购买停车券相关接口

        /// <summary>
        /// 查询期限卡计次剩余的接口
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerCentPayRule(string reqJsonStr, out string respJsonStr)
        {
            // Queries the remaining uses of a count card. It parses WeChatJFZFSRCH and, after the
            // signature passes, requires positive VipType, StoreId and HYID, checked in that
            // order.
            respJsonStr = string.Empty;
            CrmAppInterface returnError = new CrmAppInterface();
            string Error = string.Empty;//错误信息
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                Error = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, Error);
            }
            else
            {
                //解析json字符串
                AppHtml5Interface html5Info = new AppHtml5Interface();
                html5Info = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatJFZFSRCH obj = null;
                if (html5Info != null && html5Info.data != null)
                {
                    //解析参数
                    obj = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatJFZFSRCH>(html5Info.data.ToString());
                }

                if (Error.Length == 0 && obj == null)
                {
                    Error = "非法请求：缺少必要参数data";
                }

                //验签
                if (Error.Length == 0)
                {
                    bool flag = CrmPubUtils.CheckSign(obj, html5Info.timestamp, html5Info.sign, out Error);
                    if (flag == false)
                    {
                        Error = "签名失败";
                    }
                }

                // Zero or negative VipType is treated as missing. Because of the guard chain, this
                // message takes precedence over invalid StoreId or HYID values.
                if (Error.Length == 0 && obj.VipType <= 0)
                {
                    Error = "非法请求：缺少必要参数 卡类型";
                }

                if (Error.Length == 0 && obj.StoreId <= 0)
                {
                    Error = "非法请求：缺少必要参数 门店ID";
                }

                // HYID is checked last, so a request with valid VipType and StoreId but HYID 0
                // fails here with the "会员ID" message.
                if (Error.Length == 0 && obj.HYID <= 0)
                {
                    Error = "非法请求：缺少必要参数 会员ID";
                }

                if (Error.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, Error);
                }
                else
                {
                    // The remaining-count query is done by WeChatMyCarProc.WeChatCentPayRule.
                    WeChatMyCarProc.WeChatCentPayRule(out returnError, obj, html5Info);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(returnError).Replace("\r\n", "");
                }
            }
        }

        /// <summary>
        /// Same parsing, signature check and positive VipType/StoreId/HYID checks as
        /// WeChatServerCentPayRule, but it delegates to a different processing method.
        /// </summary>
        private void WeChatServerCentPayRuleLs(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface returnError = new CrmAppInterface();
            string Error = string.Empty;//错误信息
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                Error = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, Error);
            }
            else
            {
                //解析json字符串
                AppHtml5Interface html5Info = new AppHtml5Interface();
                html5Info = Newtonsoft.Json.JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                WeChatJFZFSRCH obj = null;
                if (html5Info != null && html5Info.data != null)
                {
                    //解析参数
                    obj = Newtonsoft.Json.JsonConvert.DeserializeObject<WeChatJFZFSRCH>(html5Info.data.ToString());
                }

                if (Error.Length == 0 && obj == null)
                {
                    Error = "非法请求：缺少必要参数data";
                }

                //验签
                if (Error.Length == 0)
                {
                    bool flag = CrmPubUtils.CheckSign(obj, html5Info.timestamp, html5Info.sign, out Error);
                    if (flag == false)
                    {
                        Error = "签名失败";
                    }
                }

                if (Error.Length == 0 && obj.VipType <= 0)
                {
                    Error = "非法请求：缺少必要参数 卡类型";
                }

                if (Error.Length == 0 && obj.StoreId <= 0)
                {
                    Error = "非法请求：缺少必要参数 门店ID";
                }

                if (Error.Length == 0 && obj.HYID <= 0)
                {
                    Error = "非法请求：缺少必要参数 会员ID";
                }

                if (Error.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, Error);
                }
                else
                {
                    // This variant calls WeChatCentPayRuleLs and serializes its result the same
                    // way as the other handlers.
                    WeChatMyCarProc.WeChatCentPayRuleLs(out returnError, obj, html5Info);
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(returnError).Replace("\r\n", "");
                }
            }
        }
        #endregion
        #endregion
    }
}
