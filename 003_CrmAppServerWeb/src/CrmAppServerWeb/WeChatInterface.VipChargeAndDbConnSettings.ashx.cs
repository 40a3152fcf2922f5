/*
 * Handles two signed WeChat server calls: a membership-card charge unified order and a member's
 * monthly spending query. Each handler parses a JSON envelope carrying appId, sign, timestamp and
 * data. It deserializes the data field into a typed request, verifies the signature over it and
 * checks one required field. It then passes the request and envelope to a processing class, whose
 * response package is serialized back with line breaks removed. Validation failures short-circuit
 * through a description string filled by the first failing check, and a nested class with a static
 * list holds database connection settings.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Data.SqlClient;
using System.Data.Common;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using BravaLia.Crm.AppServer;
using CRMAppServerProc.src.Crm.Server;
using Newtonsoft.Json;

namespace CrmAppServerWeb
{
    /// <summary>
    /// WeChatInterface 的摘要说明
    /// </summary>
    public partial class WeChatInterface : IHttpHandler
    {
        /// <summary>
        /// 会员卡充值统一下单  微信服务器调用
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerSubmitHYKChargeUnifiedorder(string reqJsonStr, out string respJsonStr)
        {
            // respJsonStr is an out parameter, so it is assigned before any return path can be
            // taken.
            respJsonStr = string.Empty;
            CrmAppInterface appRespPkg = new CrmAppInterface();
            string tmpDesc = string.Empty;
            //传入参数：appId,sign,timestamp,data

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                tmpDesc = "非法请求：缺少必要参数";
                // An empty body is answered at once with failure code 2, before any
                // deserialization is tried.
                respJsonStr = SpellFailJson(2, tmpDesc);
                return;
            }

            AppHtml5Interface reqArgsObj1 = new AppHtml5Interface();
            reqArgsObj1 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            WeChatPayHYKUnifiedOrderCondition reqWeChatPayHYKUnifiedOrder = null;
            // Deserializing the JSON literal null yields null, so both the envelope and its data
            // field are checked before use.
            if (reqArgsObj1 != null && reqArgsObj1.data != null)
            {
                // data is held as an untyped value; turning it back into text lets it be
                // deserialized into the concrete charge request.
                reqWeChatPayHYKUnifiedOrder = JsonConvert.DeserializeObject<WeChatPayHYKUnifiedOrderCondition>(reqArgsObj1.data.ToString());
            }
            // Each later check runs only while tmpDesc is still empty, so the message of the first
            // failure is the one returned.
            if (tmpDesc.Length == 0 && reqWeChatPayHYKUnifiedOrder == null)
            {
                tmpDesc = "非法请求：缺少必要参数data";
            }

            if (tmpDesc.Length == 0)
            {
                // The signature is checked against the typed data object together with the
                // envelope's timestamp and sign; a false result replaces whatever description
                // CheckSign produced with a fixed signing-failure message.
                bool bRet = CrmPubUtils.CheckSign(reqWeChatPayHYKUnifiedOrder, reqArgsObj1.timestamp, reqArgsObj1.sign, out tmpDesc);
                if (bRet == false)
                {
                    tmpDesc = "签名失败";
                }
            }

            // Amounts of zero or below are rejected; for example, totalMoney 0 gives the
            // missing-amount message instead of creating an order.
            if (tmpDesc.Length == 0 && reqWeChatPayHYKUnifiedOrder.totalMoney <= 0)
            {
                tmpDesc = "非法请求：缺少必要参数 交易金额";
            }

            // Every validation failure leaves through this single branch with failure code 2.
            if (tmpDesc.Length > 0)
            {
                respJsonStr = SpellFailJson(2, tmpDesc);
                return;
            }


            //处理相关业务逻辑
            WeChatBuyCouponPayProc.WeChatHYKChargeUnifiedorder(out appRespPkg, reqWeChatPayHYKUnifiedOrder, reqArgsObj1);
            //返回结果
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appRespPkg).Replace("\r\n", "");
        }

        /// <summary>
        /// 获取会员帐号的月消费
        /// </summary>
        /// <param name="reqJsonStr"></param>
        /// <param name="respJsonStr"></param>
        private void WeChatServerGetVipPayRecord(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface appRespPkg = new CrmAppInterface();
            string tmpDesc = string.Empty;
            //传入参数：appId,sign,timestamp,data

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                tmpDesc = "非法请求：缺少必要参数";
                respJsonStr = SpellFailJson(2, tmpDesc);
                return;
            }

            AppHtml5Interface reqArgsObj1 = new AppHtml5Interface();
            reqArgsObj1 = JsonConvert.DeserializeObject<AppHtml5Interface>(reqJsonStr);
            VipOnlinePay reqVipOnlinePay = null;
            if (reqArgsObj1 != null && reqArgsObj1.data != null)
            {
                reqVipOnlinePay = JsonConvert.DeserializeObject<VipOnlinePay>(reqArgsObj1.data.ToString());
            }
            if (tmpDesc.Length == 0 && reqVipOnlinePay == null)
            {
                tmpDesc = "非法请求：缺少必要参数data";
            }

            if (tmpDesc.Length == 0)
            {
                // Same signature rule as the charge handler, applied here to the monthly-spending
                // request.
                bool bRet = CrmPubUtils.CheckSign(reqVipOnlinePay, reqArgsObj1.timestamp, reqArgsObj1.sign, out tmpDesc);
                if (bRet == false)
                {
                    tmpDesc = "签名失败";
                }
            }

            // months must be positive; a value of 0 or a negative count is reported as a missing
            // month parameter.
            if (tmpDesc.Length == 0 && reqVipOnlinePay.months <= 0)
            {
                tmpDesc = "非法请求：缺少必要参数 月份";
            }

            if (tmpDesc.Length > 0)
            {
                respJsonStr = SpellFailJson(2, tmpDesc);
                return;
            }


            //处理相关业务逻辑
            WeChatRechargeCardProc.WeChatGetVipPayItem(out appRespPkg, reqVipOnlinePay, reqArgsObj1);
            //返回结果
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(appRespPkg).Replace("\r\n", "");
        }

        #region
        /// <summary>
        /// Describes one database connection: its name, provider name, connection string and the
        /// provider factory used to create connections.
        /// </summary>
        public class WeChatDbConnSettings
        {
            /// <summary>
            /// 连接名称
            /// </summary>
            public string ConnName = string.Empty;
            /// <summary>
            /// SQLClient
            /// </summary>
            public string ProviderName = string.Empty;
            /// <summary>
            /// 连接串
            /// </summary>
            public string ConnStr = string.Empty;

            public DbProviderFactory ProviderFactory = null;//构造目的数据库同名称的连接
        }


        /// <summary>
        /// Static, so the list is shared by every instance of the handler within the application
        /// domain rather than kept per request.
        /// </summary>
        private static List<WeChatDbConnSettings> dbConnSettingsList = new List<WeChatDbConnSettings>();

        #endregion
    }
}
