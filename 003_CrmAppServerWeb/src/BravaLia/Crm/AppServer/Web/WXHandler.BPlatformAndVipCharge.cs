/*
 * Turns the raw JSON of WeChat and H5 requests into calls on the CRM processing classes, one
 * private or public handler method per operation. Each handler parses an AppHtml5Interface
 * envelope, parses its data member a second time into a request type for that operation, and then
 * runs a chain of checks. The checks are required data, a signature check, and field rules. Each
 * check runs only while errCode is still empty, so the first failure decides the message passed to
 * SpellFailJson with code 2. On success a processing method fills a CrmAppInterface through an out
 * parameter, and that result is serialized with dates shortened and CRLF pairs removed. A few
 * handlers skip the data or signature steps and pass only the envelope on.
 */
using System;
using System.Collections.Generic;
using System.Web;
using CRMAppServerProc;
using CRMAppServerProc.src.Crm.Server;
using Newtonsoft.Json;

namespace BravaLia.Crm.AppServer.Web
{
    public partial class WXHandler : IHttpHandler
    {
        /// <summary>
        /// Holds one named database connection: its name, its provider name, its connection string
        /// and the provider factory built for it. ProviderFactory starts as null, so code that
        /// reads an entry must handle an entry whose factory was never filled in.
        /// </summary>
        public class WeChatDbConnSettings
        {
            public string ConnName = string.Empty;          //连接名称
            public string ProviderName = string.Empty;      //提供程序名称
            public string ConnStr = string.Empty;           //连接字符串
            public System.Data.Common.DbProviderFactory ProviderFactory = null; //连接工厂
        }

        /// <summary>
        /// Static, so one list is shared by every WXHandler instance in the application domain
        /// rather than held per request.
        /// </summary>
        private static List<WeChatDbConnSettings> dbConnSettingsList = new List<WeChatDbConnSettings>();

        #region 微信会员充值

        /// <summary>
        /// 尊贝充值MSED
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipMSED(string reqJsonStr, out string respJsonStr)
        {
            // Assigned first because an out parameter must be set on every path; each branch below
            // then overwrites it with either a failure JSON or the serialized result.
            respJsonStr = string.Empty;
            // A placeholder only: the processing call's out parameter replaces it before it is
            // serialized, and on the failure paths it is never used.
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            // Both null and "" fail here at once; a whitespace-only body passes this test and
            // reaches the JSON parser.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                // Starts as an empty GetEDinfo instead of null, so when the envelope is null or
                // carries no data the processing call still receives a default-valued request
                // object.
                GetEDinfo reqDataObj = new GetEDinfo();
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                // Json.NET throws on malformed JSON and nothing here catches it, so the exception
                // leaves this method; text such as "null" gives a null envelope instead.
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // data is turned back into JSON text with ToString and parsed a second time, this
                // time into the request type for this operation.
                if (html5parameter != null && html5parameter.data != null)
                {
                    reqDataObj =
                       JsonConvert.DeserializeObject<GetEDinfo>(html5parameter.data.ToString());
                }
                // errCode is still empty at this point, so the success branch is always the one
                // taken; this operation makes no signature check.
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // The processing call gets both the typed request and the whole envelope, and
                    // writes its result into obj.
                    WeChatZMProc.WeChatGetVipEd(out obj, reqDataObj, html5parameter);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }            
        }

        #endregion

        #region 微信订单查询
        /// <summary>
        /// 获得单据列表
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetOrderListForBplateForm(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // Kept null until data is present, so the null test below reports a missing
                // envelope and a missing data member in the same way.
                WeChatGetOrderListForBplateForm_P reqDataObj = null;
                if (html5parameter != null && html5parameter.data != null)
                {
                    reqDataObj = JsonConvert.DeserializeObject<WeChatGetOrderListForBplateForm_P>(html5parameter.data.ToString());
                }
                // When the envelope itself is null, reqDataObj stays null, so this error is set
                // and the signature step is skipped. That skip keeps html5parameter from being
                // dereferenced on that path.
                if (errCode.Length == 0 && reqDataObj == null)
                {
                    errCode = "非法请求：缺少必要参数data";
                }
                if (errCode.Length == 0)
                {
                    // CheckSign also writes errCode through its out parameter; the later field
                    // checks run only if it leaves errCode empty when it returns true.
                    bool blny = CrmPubUtils.CheckSign(reqDataObj, html5parameter.timestamp, html5parameter.sign, out errCode);
                    // On false, whatever message CheckSign wrote is replaced by the fixed
                    // signature-failure text, so the caller never sees CheckSign's own reason.
                    if (!blny)
                    {
                        errCode = "签名失败";
                    }
                }
                // Only negative page numbers are rejected: pageNo 0 passes and pageNo -1 fails, so
                // both zero-based and one-based numbering reach the processing call.
                if (errCode.Length == 0 && reqDataObj.pageNo < 0)
                {
                    errCode = "非法请求：缺少必要参数 页码";
                }
                // Zero is rejected here as well as negatives: pageSize 10 passes, while pageSize 0
                // fails with the page-size message.
                if (errCode.Length == 0 && (reqDataObj.pageSize <= 0))
                {
                    errCode = "非法请求：缺少必要参数 分页数量";
                }
                // Reached with at most one message, the first check that failed; for example, a
                // bad signature together with pageSize 0 reports only the signature failure.
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // Paging values are passed on untouched inside reqDataObj; this handler does
                    // no slicing of the list itself.
                    WeChatVipSaleBillProc.WeChatGetOrderListForBplateForm(out obj, reqDataObj, html5parameter);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }
        }
        /// <summary>
        /// 获得单据明细
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetOrderInfoForBplateForm(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // Same envelope-then-data parsing as the list handler, but into the type that
                // carries a single orderNo.
                WeChatGetOrderInfoForBplateForm_P reqDataObj = null;
                if (html5parameter != null && html5parameter.data != null)
                {
                    reqDataObj = JsonConvert.DeserializeObject<WeChatGetOrderInfoForBplateForm_P>(html5parameter.data.ToString());
                }
                if (errCode.Length == 0 && reqDataObj == null)
                {
                    errCode = "非法请求：缺少必要参数data";
                }
                if (errCode.Length == 0)
                {
                    bool blny = CrmPubUtils.CheckSign(reqDataObj, html5parameter.timestamp, html5parameter.sign, out errCode);
                    if (!blny)
                    {
                        errCode = "签名失败";
                    }
                }
                // string.IsNullOrEmpty rejects both a missing and an empty order number; a value
                // of spaces passes and is left to the processing call.
                if (errCode.Length == 0 && string.IsNullOrEmpty(reqDataObj.orderNo))
                {
                    errCode = "非法请求：缺少必要参数 单号";
                }
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // Runs only after data, signature and orderNo have all passed, in that order.
                    WeChatVipSaleBillProc.WeChatGetOrderInfoForBplateForm(out obj, reqDataObj, html5parameter);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }
        }
        #endregion

        #region 获得会员卡组类型及其对应的所有开卡金额
        /// <summary>
        /// 注册时获取会员卡组类型及对应的开卡金额
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipCardGroupInfo(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                // Only the envelope is parsed; any data member is ignored by this handler and no
                // signature is checked.
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // errCode cannot be set between its empty start and here, so the processing call
                // always runs once the body is non-empty.
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // Receives only the envelope, so any request values it needs come from the
                    // envelope's own members.
                    WeChatZMProc.WeChatGetVipGroupInfo(out obj, html5parameter);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }
        }
        #endregion

        #region 微信 获取黑名单信息
        /// <summary>
        /// 获取黑名单信息 
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetFlyInfoForBplateForm(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // The idNo carried in this request type is the only field rule checked after the
                // signature.
                WeChatGetFly reqDataObj = null;
                if (html5parameter != null && html5parameter.data != null)
                {
                    reqDataObj = JsonConvert.DeserializeObject<WeChatGetFly>(html5parameter.data.ToString());
                }
                if (errCode.Length == 0 && reqDataObj == null)
                {
                    errCode = "非法请求：缺少必要参数data";
                }
                if (errCode.Length == 0)
                {
                    bool blny = CrmPubUtils.CheckSign(reqDataObj, html5parameter.timestamp, html5parameter.sign, out errCode);
                    if (!blny)
                    {
                        errCode = "签名失败";
                    }
                }
                // Checked after the signature, so an unsigned request with an empty idNo reports
                // the signature failure rather than the missing ID number.
                if (errCode.Length == 0 && string.IsNullOrEmpty(reqDataObj.idNo))
                {
                    errCode = "非法请求：缺少必要参数 身份证号";
                }
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // A lookup keyed by idNo; the typed request and the envelope both go to the
                    // processing call.
                    WeChatZMProc.WeChatGetFlyInfoForBplateForm(out obj, reqDataObj, html5parameter);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }
        }
        /// <summary>
        /// 修改黑名单备注
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerUpdateFlyInfoForBplateForm(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // Shares the idNo rule with the lookup handler above; the remark text it carries
                // is not checked here.
                WeChatUpdateFlyInfo reqDataObj = null;
                if (html5parameter != null && html5parameter.data != null)
                {
                    reqDataObj = JsonConvert.DeserializeObject<WeChatUpdateFlyInfo>(html5parameter.data.ToString());
                }
                if (errCode.Length == 0 && reqDataObj == null)
                {
                    errCode = "非法请求：缺少必要参数data";
                }
                if (errCode.Length == 0)
                {
                    bool blny = CrmPubUtils.CheckSign(reqDataObj, html5parameter.timestamp, html5parameter.sign, out errCode);
                    if (!blny)
                    {
                        errCode = "签名失败";
                    }
                }
                // Only idNo is required; any other update fields are passed through unchecked for
                // the processing call to handle.
                if (errCode.Length == 0 && string.IsNullOrEmpty(reqDataObj.idNo))
                {
                    errCode = "非法请求：缺少必要参数 身份证号";
                }
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // The write happens only inside this call, after every check in this handler
                    // has passed.
                    WeChatZMProc.WeChatUpdateFlyInfoForBplateForm(out obj, reqDataObj, html5parameter);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }
        }
        #endregion

        #region 微信  获取会员黑名单的历史记录
        /// <summary>
        /// 获取会员黑名单的历史记录
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetFlyHistoryInfoForBplateForm(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // The third handler keyed by idNo, with the same order of checks: data, then
                // signature, then ID number.
                WeChatGetFlyHistoryInfo reqDataObj = null;
                if (html5parameter != null && html5parameter.data != null)
                {
                    reqDataObj = JsonConvert.DeserializeObject<WeChatGetFlyHistoryInfo>(html5parameter.data.ToString());
                }
                if (errCode.Length == 0 && reqDataObj == null)
                {
                    errCode = "非法请求：缺少必要参数data";
                }
                if (errCode.Length == 0)
                {
                    bool blny = CrmPubUtils.CheckSign(reqDataObj, html5parameter.timestamp, html5parameter.sign, out errCode);
                    if (!blny)
                    {
                        errCode = "签名失败";
                    }
                }
                // Same empty-or-null rule for the ID number as the lookup and update handlers.
                if (errCode.Length == 0 && string.IsNullOrEmpty(reqDataObj.idNo))
                {
                    errCode = "非法请求：缺少必要参数 身份证号";
                }
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // Returns the history through obj like the other handlers; the response format
                    // does not depend on the operation.
                    WeChatZMProc.WeChatGetFlyHistoryInfoForBplateForm(out obj, reqDataObj, html5parameter);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }
        }
        #endregion

        #region 微信 充值优惠包
        /// <summary>
        /// 查询可以充值的所有优惠包
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetBuyCouponPackageRuleList(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                // Stays an empty string and is never filled from the envelope in this handler.
                string reqDataObj = string.Empty;
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                if (errCode.Length == 0)
                {
                    // The data argument is the empty reqDataObj string, so html5parameter.data
                    // takes no part in this check; only the envelope's timestamp and sign are
                    // passed along with it.
                    bool blny = CrmPubUtils.CheckSign(reqDataObj, html5parameter.timestamp, html5parameter.sign, out errCode);
                    if (!blny)
                    {
                        errCode = "签名失败";
                    }
                }
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // The rule list is looked up from the envelope alone; no typed request object
                    // is passed.
                    WeChatBuyCouponPayProc.WeChatGetBuyCouponPackageRuleList(out obj, html5parameter);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }
        }
        #endregion

        #region 微信-储值卡统一下单
        /// <summary>
        /// Starts a stored-value card charge order. The request must carry data, a valid signature
        /// and a positive totalMoney before the order call runs.
        /// </summary>
        private void WeChatServerSubmitHYKChargeUnifiedorder(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // Parsed from data like the other signed handlers; totalMoney is the only field
                // rule checked after parsing.
                WeChatPayHYKUnifiedOrderCondition reqDataObj = null;
                if (html5parameter != null && html5parameter.data != null)
                {
                    reqDataObj = JsonConvert.DeserializeObject<WeChatPayHYKUnifiedOrderCondition>(html5parameter.data.ToString());
                }
                if (errCode.Length == 0 && reqDataObj == null)
                {
                    errCode = "非法请求：缺少必要参数data";
                }
                if (errCode.Length == 0)
                {
                    bool blny = CrmPubUtils.CheckSign(reqDataObj, html5parameter.timestamp, html5parameter.sign, out errCode);
                    if (!blny)
                    {
                        errCode = "签名失败";
                    }
                }
                // Written as not-greater-than-zero, so 0 and negative amounts both fail: 0.01
                // passes, while 0 gives the amount message.
                if (errCode.Length == 0 && !(reqDataObj.totalMoney > 0))
                {
                    errCode = "非法请求：缺少必要参数 交易金额";
                }
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // Only reached with a positive amount and a passing signature, so the order
                    // call never sees a zero or negative totalMoney from this path.
                    WeChatBuyCouponPayProc.WeChatHYKChargeUnifiedorder(out obj, reqDataObj, html5parameter);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }
        }
        #endregion

        #region OA商城用户线上充值
        //获取会员在线缴费月份
        private void WeChatServerGetVipPayRecord(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // The request type whose months field decides whether the payment lookup runs.
                VipOnlinePay reqDataObj = null;
                if (html5parameter != null && html5parameter.data != null)
                {
                    reqDataObj = JsonConvert.DeserializeObject<VipOnlinePay>(html5parameter.data.ToString());
                }
                if (errCode.Length == 0 && reqDataObj == null)
                {
                    errCode = "非法请求：缺少必要参数data";
                }
                if (errCode.Length == 0)
                {
                    bool blny = CrmPubUtils.CheckSign(reqDataObj, html5parameter.timestamp, html5parameter.sign, out errCode);
                    if (!blny)
                    {
                        errCode = "签名失败";
                    }
                }
                // months must be at least 1 if it is an integer; 0 and negative values both fail
                // with the month message.
                if (errCode.Length == 0 && !(reqDataObj.months > 0))
                {
                    errCode = "非法请求：缺少必要参数 月份";
                }
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // Written with the full namespace; the call gets the typed request and the
                    // envelope like the other signed handlers.
                    CRMAppServerProc.src.Crm.Server.WeChatRechargeCardProc.WeChatGetVipPayItem(out obj, reqDataObj, html5parameter);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }
        }
        #endregion

        #region 获取合约机会员补差价
        /// <summary>
        /// Public, unlike the other handlers here, so it can also be called from outside this
        /// class. Only the envelope is parsed and no signature is checked.
        /// </summary>
        public void WeChatServerGetSupplyVipMemberAddCent(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // errCode is still empty, so this call always runs for a non-empty body, with
                    // the envelope as its only input.
                    WeChatVipInfoProc.WeChatGetSupplyVipMemberAddCent(out obj, html5parameter);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }
        }
        #endregion

        #region 微信 更改会员信息(会员制)
        /// <summary>
        /// 更新会员信息
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerUpdateMemberInfo2(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // Parsed from data, and then only the data and signature checks apply; no field of
                // the update is checked in this handler.
                WeChatUpdateMemberInfo reqDataObj = null;
                if (html5parameter != null && html5parameter.data != null)
                {
                    reqDataObj = JsonConvert.DeserializeObject<WeChatUpdateMemberInfo>(html5parameter.data.ToString());
                }
                if (errCode.Length == 0 && reqDataObj == null)
                {
                    errCode = "非法请求：缺少必要参数data";
                }
                if (errCode.Length == 0)
                {
                    bool blny = CrmPubUtils.CheckSign(reqDataObj, html5parameter.timestamp, html5parameter.sign, out errCode);
                    if (!blny)
                    {
                        errCode = "签名失败";
                    }
                }
                // Only a missing data member or a failed signature can stop the update; any
                // content inside data goes through as sent.
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // The update itself and all field rules are left to this call.
                    WeChatVipInfoProc.WeChatUpdateMemberInfo2(out obj, reqDataObj, html5parameter);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }
        }
        #endregion       

        #region 会员制-充值规则查询
        //充值规则
        private void WeChatServerRechargeVipRule(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // Parsed from data and signature-checked; no field rule follows before the lookup.
                WeChatGetMemberRuleInfo reqDataObj = null;
                if (html5parameter != null && html5parameter.data != null)
                {
                    reqDataObj = JsonConvert.DeserializeObject<WeChatGetMemberRuleInfo>(html5parameter.data.ToString());
                }
                if (errCode.Length == 0 && reqDataObj == null)
                {
                    errCode = "非法请求：缺少必要参数data";
                }
                if (errCode.Length == 0)
                {
                    bool blny = CrmPubUtils.CheckSign(reqDataObj, html5parameter.timestamp, html5parameter.sign, out errCode);
                    if (!blny)
                    {
                        errCode = "签名失败";
                    }
                }
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // The argument order differs from most calls in this file: the envelope comes
                    // before the typed request.
                    CRMAppServerProc.src.Crm.Server.WeChatSDProc.WeChatGetMemberPayRuleInfo(out obj, html5parameter, reqDataObj);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }
        }
        #endregion

        //会员制微信支付统一订单
        private void WeChatServerSubmitChargeVipUnifiedorder(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // A second charge-order request type; unlike the stored-value handler above, it
                // gets no amount check before the order call.
                WeChatPayHYKUnifiedOrderCondition2 reqDataObj = null;
                if (html5parameter != null && html5parameter.data != null)
                {
                    reqDataObj = JsonConvert.DeserializeObject<WeChatPayHYKUnifiedOrderCondition2>(html5parameter.data.ToString());
                }
                if (errCode.Length == 0 && reqDataObj == null)
                {
                    errCode = "非法请求：缺少必要参数data";
                }
                if (errCode.Length == 0)
                {
                    // Same CheckSign rule: a true result must leave errCode empty, or the order
                    // call is skipped anyway.
                    bool blny = CrmPubUtils.CheckSign(reqDataObj, html5parameter.timestamp, html5parameter.sign, out errCode);
                    if (!blny)
                    {
                        errCode = "签名失败";
                    }
                }
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // Any amount rules for this order are left to the processing call, which
                    // receives the typed request and the envelope.
                    CRMAppServerProc.src.Crm.Server.WeChatSDProc.WeChatHYKChargeUnifiedorder(out obj, reqDataObj, html5parameter);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }
        }

        #region 会员转类型（2019-05-14） - 临界点请求
        // 会员转类型
        private void WeChatServerSummitUpdateVipType_LJ(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // The request type whose data is signature-checked before the vip type change is
                // submitted.
                wechatfinger reqDataObj = null;
                if (html5parameter != null && html5parameter.data != null)
                {
                    reqDataObj =
                       JsonConvert.DeserializeObject<wechatfinger>(html5parameter.data.ToString());
                }
                if (errCode.Length == 0 && reqDataObj == null)
                {
                    errCode = "非法请求：缺少必要参数data";
                }
                if (errCode.Length == 0)
                {
                    bool blny = CrmPubUtils.CheckSign(reqDataObj, html5parameter.timestamp, html5parameter.sign, out errCode);
                    if (!blny)
                    {
                        errCode = "签名失败";
                    }
                }
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // Envelope first, then typed request, matching the recharge-rule call rather
                    // than most calls here.
                    WeChatVipInfoProc.SummitUpdateVipType_LJ(out obj, html5parameter, reqDataObj);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }
        }
        #endregion
        #region OA商城-获取礼品卡转赠记录
        //获取礼品卡转赠记录
        private void WeChatServerGetGiftCardTransRecord(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // This request is parsed only so it can take part in the signature; the processing
                // call below does not receive it.
                AppSubmitGiftInfo reqDataObj = null;
                if (html5parameter != null && html5parameter.data != null)
                {
                    reqDataObj =
                       JsonConvert.DeserializeObject<AppSubmitGiftInfo>(html5parameter.data.ToString());
                }
                if (errCode.Length == 0 && reqDataObj == null)
                {
                    errCode = "非法请求：缺少必要参数data";
                }
                if (errCode.Length == 0)
                {
                    // This group of gift-card handlers builds the expected signature with GetSign
                    // and compares it here, rather than calling CheckSign.
                    string sysSign = CrmPubUtils.GetSign(reqDataObj, html5parameter);
                    // Fails when either signature is null or empty, or when they differ after
                    // ignoring case. For example, "ABC1" and "abc1" match, while an empty client
                    // sign fails even if GetSign also returned empty.
                    if (string.IsNullOrEmpty(sysSign) || string.IsNullOrEmpty(html5parameter.sign)
                        || !string.Equals(sysSign, html5parameter.sign, StringComparison.OrdinalIgnoreCase))
                    {
                        errCode = "签名失败";
                    }
                }
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // Only the envelope is passed, so the record lookup relies on the envelope's
                    // members and not on the signed data object.
                    WeChatBuyGiftCardProc.GetGiftCardTransRecord(out obj, html5parameter);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }
        }
        #endregion
        #region OA商城- 礼品卡转赠第一步
        /// <summary>
        /// First step of a gift-card transfer. It checks data and a GetSign-based signature, then
        /// passes the prepare request to the transfer code.
        /// </summary>
        private void WeChatServerPREPAREGiftCard(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // The prepare request type, used both in the signature and by the processing call.
                WeChatPrepareGift reqDataObj = null;
                if (html5parameter != null && html5parameter.data != null)
                {
                    reqDataObj =
                       JsonConvert.DeserializeObject<WeChatPrepareGift>(html5parameter.data.ToString());
                }
                if (errCode.Length == 0 && reqDataObj == null)
                {
                    errCode = "非法请求：缺少必要参数data";
                }
                if (errCode.Length == 0)
                {
                    // Uses the same compare-after-GetSign rule as the other gift-card handlers, so
                    // a sign that differs only in letter case is accepted.
                    string sysSign = CrmPubUtils.GetSign(reqDataObj, html5parameter);
                    if (string.IsNullOrEmpty(sysSign) || string.IsNullOrEmpty(html5parameter.sign)
                        || !string.Equals(sysSign, html5parameter.sign, StringComparison.OrdinalIgnoreCase))
                    {
                        errCode = "签名失败";
                    }
                }
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // Only the processing call acts on the transfer; this handler does no checks
                    // on the gift-card fields themselves.
                    WeChatBuyGiftCardProc.PrePareGiftCardTransVip(out obj, reqDataObj, html5parameter);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }
        }
        #endregion

        #region OA商城- 礼品卡转赠第三步
        /// <summary>
        /// Confirming step of a gift-card transfer. It checks data and signature the same way as
        /// the prepare step.
        /// </summary>
        private void WeChatServerComfirmGiftCard(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // The same WeChatSubmitGift type is used by the cancel handler, so one request
                // shape serves both confirm and cancel.
                WeChatSubmitGift reqDataObj = null;
                if (html5parameter != null && html5parameter.data != null)
                {
                    reqDataObj =
                       JsonConvert.DeserializeObject<WeChatSubmitGift>(html5parameter.data.ToString());
                }
                if (errCode.Length == 0 && reqDataObj == null)
                {
                    errCode = "非法请求：缺少必要参数data";
                }
                if (errCode.Length == 0)
                {
                    string sysSign = CrmPubUtils.GetSign(reqDataObj, html5parameter);
                    if (string.IsNullOrEmpty(sysSign) || string.IsNullOrEmpty(html5parameter.sign)
                        || !string.Equals(sysSign, html5parameter.sign, StringComparison.OrdinalIgnoreCase))
                    {
                        errCode = "签名失败";
                    }
                }
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // Confirm and cancel differ only in which processing call receives the same
                    // checked request.
                    WeChatBuyGiftCardProc.ComfirmGiftCardTransVip(out obj, reqDataObj, html5parameter);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }
        }
        #endregion
        #region OA商城-礼品卡转赠(取消)
        /// <summary>
        /// Cancels a gift-card transfer. Its checks match the confirm handler step for step.
        /// </summary>
        private void WeChatServerChanelGiftCard(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                // Parsed into the same type as the confirm step; nothing in the handler itself
                // tells a cancel request apart from a confirm request.
                WeChatSubmitGift reqDataObj = null;
                if (html5parameter != null && html5parameter.data != null)
                {
                    reqDataObj =
                       JsonConvert.DeserializeObject<WeChatSubmitGift>(html5parameter.data.ToString());
                }
                if (errCode.Length == 0 && reqDataObj == null)
                {
                    errCode = "非法请求：缺少必要参数data";
                }
                if (errCode.Length == 0)
                {
                    string sysSign = CrmPubUtils.GetSign(reqDataObj, html5parameter);
                    if (string.IsNullOrEmpty(sysSign) || string.IsNullOrEmpty(html5parameter.sign)
                        || !string.Equals(sysSign, html5parameter.sign, StringComparison.OrdinalIgnoreCase))
                    {
                        errCode = "签名失败";
                    }
                }
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // The cancel call gets the typed request and the envelope and writes its
                    // result into obj.
                    WeChatBuyGiftCardProc.ChanelGiftCardTransVip(out obj, reqDataObj, html5parameter);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }
        }
        #endregion


        #region OA商城- 自动批处理事件
        /// <summary>
        /// Runs batch work on request. The body only has to parse as an envelope, since no data or
        /// signature check is made.
        /// </summary>
        private void WeChatServerAutoTask(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface obj = new CrmAppInterface();
            // 判断是否存在失败的原因
            string errCode = string.Empty;
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                errCode = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, errCode);
            }
            else
            {
                AppHtml5Interface html5parameter = new AppHtml5Interface();
                // Only parsed here so it can be handed to the coupon update below.
                html5parameter = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
                if (errCode.Length > 0)
                {
                    respJsonStr = SpellFailJson(2, errCode);
                }
                else
                {
                    // Runs first and returns no result. If it throws, the coupon update below does
                    // not run and no response is built.
                    WeChatBuyGiftCardProc.WeChatTransfertAutoBack();
                    // Only this second call's result goes into obj, so the response reflects the
                    // coupon update and says nothing about the step above.
                    WeChatBuyCouponPayProc.WeChatGetUpdateCoupon(out obj, html5parameter);
                    //修正时间格式
                    respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(obj).Replace("\r\n", "");
                }
            }
        }
        #endregion
    }

}
