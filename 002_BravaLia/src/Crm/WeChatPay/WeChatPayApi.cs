/*
 * Checks a WeChat Pay response held in a WxPayData. GetPayResult turns it into JSON and then into
 * the nested WeChatPayData, checks return_code and then result_code, and when both are SUCCESS it
 * recomputes the signature and compares it with the returned sign. GetSignature collects the
 * listed non-empty fields, plus numbered coupon entries read straight from the WxPayData, into a
 * Hashtable. formatParameters joins these as key=value pairs sorted by key. The merchant KEY is
 * appended last, and GetMD5String hashes the whole string. The caller gets the outcome through the
 * return value, the msg text and trade_state, which is written only when result_code is SUCCESS.
 */
using BravaLia.Crm.WeChatPay;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.Security;

namespace BravaLia.Crm.WeChatPay
{
    public class WeChatPayApi
    {
        /// <summary>
        /// 获取付款结果
        /// </summary>
        /// <param name="msg">错误信息</param>
        /// <param name="result">微信接口返回的数据</param>
        /// <param name="wXZFConfig">微信配置信息</param>
        /// <param name="trade_state">交易状态</param>
        /// <returns>交易成功标示</returns>
        public static bool GetPayResult(out string msg, WxPayData result, WxPayConfig.WXZFConfig wXZFConfig, ref string trade_state)
        {
            // msg carries the outcome: every failing branch sets it, and the final return turns a
            // non-empty msg into false.
            msg = string.Empty;
            //交易结果校验
            WeChatPayData payData = new WeChatPayData();
            // The round trip through JSON copies WxPayData keys into the fields of the same name.
            // Keys with no matching field are dropped, and fields missing from the response keep
            // their string.Empty default, so the comparisons below never see null.
            payData = JsonConvert.DeserializeObject<WeChatPayData>(result.ToJson());
            // return_code only reports whether the call itself worked, so result_code is read only
            // after it is SUCCESS. A failed call reports return_msg, and a failed business result
            // reports err_code_des.
            if (payData.return_code == "SUCCESS")
            {
                if (payData.result_code == "SUCCESS")
                {
                    // trade_state is handed back before the signature check, so the caller
                    // receives it even when a signature mismatch makes the method return false.
                    trade_state = payData.trade_state;
                    //交易签名校验
                    string sign = GetSignature(payData, result, wXZFConfig);
                    // The comparison is ordinal and case-sensitive. GetSignature produces
                    // uppercase hex, so the returned sign must also be uppercase hex to match.
                    if (payData.sign != sign)
                    {
                        msg = "微信支付签名验证错误！";
                    }
                }
                else
                {
                    // If err_code_des is empty, msg is just the prefix. It is still non-empty, so
                    // the result is still false.
                    msg = "微信API" + payData.err_code_des;
                }
            }
            else
            {
                msg = "微信API" + payData.return_msg;
            }
            return msg.Length == 0;
        }
        /// <summary>
        /// 返回数据签名
        /// </summary>
        /// <param name="payData"></param>
        /// <returns></returns>
        private static string GetSignature(WeChatPayData payData, WxPayData result, WxPayConfig.WXZFConfig wXZFConfig)
        {
            try
            {
                // Only the fields listed below go into the signed string. return_code, appid,
                // mch_id, nonce_str and result_code are added even when empty, which gives entries
                // such as "appid=". Every other field is added only when it has a value.
                Hashtable parameters = new Hashtable();
                parameters.Add("return_code", payData.return_code);
                if (!string.IsNullOrEmpty(payData.return_msg))
                    parameters.Add("return_msg", payData.return_msg);
                parameters.Add("appid", payData.appid);
                parameters.Add("mch_id", payData.mch_id);
                if (!string.IsNullOrEmpty(payData.sub_mch_id))
                    parameters.Add("sub_mch_id", payData.sub_mch_id);
                if (!string.IsNullOrEmpty(payData.attach))
                    parameters.Add("attach", payData.attach);
                if (!string.IsNullOrEmpty(payData.device_info))
                    parameters.Add("device_info", payData.device_info);
                parameters.Add("nonce_str", payData.nonce_str);
                parameters.Add("result_code", payData.result_code);
                if (!string.IsNullOrEmpty(payData.openid))
                    parameters.Add("openid", payData.openid);
                if (!string.IsNullOrEmpty(payData.is_subscribe))
                    parameters.Add("is_subscribe", payData.is_subscribe);
                if (!string.IsNullOrEmpty(payData.trade_type))
                    parameters.Add("trade_type", payData.trade_type);
                if (!string.IsNullOrEmpty(payData.bank_type))
                    parameters.Add("bank_type", payData.bank_type);
                if (!string.IsNullOrEmpty(payData.total_fee))
                    parameters.Add("total_fee", payData.total_fee);
                if (!string.IsNullOrEmpty(payData.settlement_total_fee))
                    parameters.Add("settlement_total_fee", payData.settlement_total_fee);
                if (!string.IsNullOrEmpty(payData.cash_fee))
                    parameters.Add("cash_fee", payData.cash_fee);
                if (!string.IsNullOrEmpty(payData.fee_type))
                    parameters.Add("fee_type", payData.fee_type);
                if (!string.IsNullOrEmpty(payData.cash_fee_type))
                    parameters.Add("cash_fee_type", payData.cash_fee_type);
                if (!string.IsNullOrEmpty(payData.transaction_id))
                    parameters.Add("transaction_id", payData.transaction_id);
                if (!string.IsNullOrEmpty(payData.out_trade_no))
                    parameters.Add("out_trade_no", payData.out_trade_no);
                if (!string.IsNullOrEmpty(payData.time_end))
                    parameters.Add("time_end", payData.time_end);
                if (!string.IsNullOrEmpty(payData.prepay_id))
                    parameters.Add("prepay_id", payData.prepay_id);
                if (!string.IsNullOrEmpty(payData.code_url))
                    parameters.Add("code_url", payData.code_url);
                if (!string.IsNullOrEmpty(payData.out_refund_no))
                    parameters.Add("out_refund_no", payData.out_refund_no);
                if (!string.IsNullOrEmpty(payData.refund_id))
                    parameters.Add("refund_id", payData.refund_id);
                if (!string.IsNullOrEmpty(payData.refund_fee))
                    parameters.Add("refund_fee", payData.refund_fee);
                if (!string.IsNullOrEmpty(payData.settlement_refund_fee))
                    parameters.Add("settlement_refund_fee", payData.settlement_refund_fee);
                if (!string.IsNullOrEmpty(payData.cash_refund_fee))
                    parameters.Add("cash_refund_fee", payData.cash_refund_fee);
                if (!string.IsNullOrEmpty(payData.trade_state))
                    parameters.Add("trade_state", payData.trade_state);
                if (!string.IsNullOrEmpty(payData.trade_state_desc))
                    parameters.Add("trade_state_desc", payData.trade_state_desc);
                if (!string.IsNullOrEmpty(payData.coupon_refund_count))
                    parameters.Add("coupon_refund_count", payData.coupon_refund_count);
                if (!string.IsNullOrEmpty(payData.coupon_refund_fee))
                    parameters.Add("coupon_refund_fee", payData.coupon_refund_fee);
                if (!string.IsNullOrEmpty(payData.coupon_fee))
                    parameters.Add("coupon_fee", payData.coupon_fee);
                // WeChatPayData has no fields for numbered coupons, so they are read from the raw
                // WxPayData. For example, coupon_count "2" adds each of coupon_fee_0, coupon_id_0,
                // coupon_type_0, coupon_fee_1, coupon_id_1 and coupon_type_1 that is present in
                // the response.
                if (!string.IsNullOrEmpty(payData.coupon_count))
                {
                    parameters.Add("coupon_count", payData.coupon_count);
                    // Non-numeric coupon_count text makes Convert.ToInt32 throw, which ends in the
                    // catch below.
                    for (int i = 0; i < Convert.ToInt32(payData.coupon_count); i++)
                    {
                        if (result.IsSet("coupon_fee_" + i.ToString()))
                            parameters.Add("coupon_fee_" + i.ToString(), result.GetValue("coupon_fee_" + i.ToString()).ToString());
                        if (result.IsSet("coupon_id_" + i.ToString()))
                            parameters.Add("coupon_id_" + i.ToString(), result.GetValue("coupon_id_" + i.ToString()).ToString());
                        if (result.IsSet("coupon_type_" + i.ToString()))
                            parameters.Add("coupon_type_" + i.ToString(), result.GetValue("coupon_type_" + i.ToString()).ToString());
                    }
                }
                // The key is appended after sorting, so it always comes last, e.g.
                // "appid=A&mch_id=M&nonce_str=N&result_code=SUCCESS&return_code=SUCCESS&key=K".
                string source = formatParameters(parameters, true);
                source = source + "&key=" + wXZFConfig.KEY;
                string resultstr = GetMD5String(source);
                return resultstr;
            }
            catch (Exception exp)
            {
                // On any exception, the exception text is returned in place of a hash.
                // GetPayResult then compares it with sign and normally reports the signature
                // error.
                return exp.Message;
            }
        }

        /// <summary>
        /// 获取MD5串
        /// </summary>
        /// <param name="source"></param>
        /// <returns></returns>
        private static string GetMD5String(string source)
        {
            // HashPasswordForStoringInConfigFile hashes the UTF-8 bytes of the string and returns
            // the MD5 digest as 32 uppercase hexadecimal characters.
            return FormsAuthentication.HashPasswordForStoringInConfigFile(source, "MD5");
        }

        private static string formatParameters(Hashtable parameters, bool encode)
        {
            StringBuilder sb = new StringBuilder();

            // The keys are copied and sorted with the default comparer, which compares strings
            // using the current culture. A key that is a prefix of another sorts first, e.g.
            // coupon_fee before coupon_fee_0.
            ArrayList akeys = new ArrayList(parameters.Keys);
            akeys.Sort();

            foreach (string k in akeys)
            {
                string v = (string)parameters[k];
                // Keys are lowercased and values are appended as they are, without URL encoding,
                // so the signed text is exactly the field values received.
                sb.Append(k.ToLower() + "=" + v + "&");
            }

            // Removes the trailing "&" left by the loop; an empty table gives an empty string.
            if (sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
            }

            return sb.ToString();
        }
        /// <summary>
        /// 微信返回数据
        /// </summary>
        public class WeChatPayData
        {
            /// <summary>
            /// 返回状态码
            /// SUCCESS/FAIL
            /// 此字段是通信标识，非交易标识，交易是否成功需要查看trade_state来判断
            /// </summary>
            public string return_code = string.Empty;
            /// <summary>
            /// 返回信息
            /// 返回信息，如非空，为错误原因
            /// 签名失败
            /// 参数格式校验错误
            /// </summary>
            public string return_msg = string.Empty;
            /// <summary>
            /// 应用ID
            /// 公众账号ID
            /// 调用接口提交的公众账号ID
            /// </summary>
            public string appid = string.Empty;
            /// <summary>
            /// 特约商户开发者模式  商户号
            /// 子商户ID
            /// </summary>
            public string sub_mch_id = string.Empty;
            /// <summary>
            /// 商户号
            /// 微信支付分配的商户号
            /// </summary>
            public string mch_id = string.Empty;
            /// <summary>
            /// 设备号
            /// 微信支付分配的终端设备号，
            /// </summary>
            public string device_info = string.Empty;
            /// <summary>
            /// 随机字符串
            /// 微信返回的随机字符串
            /// </summary>
            public string nonce_str = string.Empty;
            /// <summary>
            /// 签名
            /// 微信返回的签名值，详见签名算法
            /// </summary>
            public string sign = string.Empty;
            /// <summary>
            /// 业务结果
            /// SUCCESS/FAIL
            /// </summary>
            public string result_code = string.Empty;
            /// <summary>
            /// 错误代码
            /// 错误返回的信息描述
            /// </summary>
            public string err_code = string.Empty;
            /// <summary>
            /// 错误代码描述
            /// 错误返回的信息描述
            /// </summary>
            public string err_code_des = string.Empty;
            /// <summary>
            /// 用户标识
            /// 用户在商户appid下的唯一标识 下单前需获取到用户的Openid
            /// </summary>
            public string openid = string.Empty;
            /// <summary>
            /// 是否关注公众账号
            /// 用户是否关注公众账号，仅在公众账号类型支付有效
            /// </summary>
            public string is_subscribe = string.Empty;
            /// <summary>
            /// 交易类型  JSAPI 公众号支付 NATIVE 扫码支付 APP APP支付
            /// </summary>
            public string trade_type = string.Empty;
            /// <summary>
            /// 付款银行
            /// 银行类型，采用字符串类型的银行标识，银行类型见银行列表
            /// </summary>
            public string bank_type = string.Empty;
            /// <summary>
            /// 总金额
            /// 订单总金额，单位为分，只能为整数，详见支付金额
            /// </summary>
            public string total_fee = string.Empty;
            /// <summary>
            /// 应结订单金额
            /// 当订单使用了免充值型优惠券后返回该参数，应结订单金额=订单金额-免充值优惠券金额。
            /// </summary>
            public string settlement_total_fee = string.Empty;
            /// <summary>
            /// 货币种类
            /// 货币类型，符合ISO4217标准的三位字母代码，默认人民币：CNY，其他值列表详见货币类型
            /// </summary>
            public string fee_type = string.Empty;
            /// <summary>
            /// 现金支付金额
            /// 现金支付金额订单现金支付金额，详见支付金额
            /// </summary>
            public string cash_fee = string.Empty;
            /// <summary>
            /// 现金支付货币类型 	
            /// 货币类型，符合ISO4217标准的三位字母代码，默认人民币：CNY，其他值列表详见货币类型	
            /// </summary>
            public string cash_fee_type = string.Empty;
            /// <summary>
            /// 代金券或立减优惠金额
            /// 代金券或立减优惠金额<=订单总金额，订单总金额-代金券或立减优惠金额=现金支付金额，详见支付金额
            /// </summary>
            public string coupon_fee = string.Empty;
            /// <summary>
            /// 代金券或立减优惠使用数量
            /// 代金券或立减优惠使用数量
            /// </summary>
            public string coupon_count = string.Empty;

            /// <summary>
            /// 商家订单
            /// 商户系统的订单号，与请求一致。
            /// </summary>
            public string out_trade_no = string.Empty;

            /// <summary>
            ///支付完成时间
            ///支付完成时间，格式为yyyyMMddHHmmss，如2009年12 月27日9点10分10秒表示为20091227091010  其他详见时间规则
            /// </summary>
            public string time_end = string.Empty;

            /// <summary>
            /// 商家数据 附加数据
            /// 商家数据包，原样返回
            /// </summary>
            public string attach = string.Empty;
            /// <summary>
            /// 微信支付订单号
            /// 微信支付订单号
            /// </summary>
            public string transaction_id = string.Empty;
            /// <summary>
            /// 预支付交易会话标识用于后续接口调用中使用，该值有效期为2小时
            /// </summary>
            public string prepay_id = string.Empty;
            /// <summary>
            /// 二维码链接 trade_type为NATIVE是有返回，可将该参数值生成二维码展示出来进行扫码支付
            /// </summary>
            public string code_url = string.Empty;
            /// <summary>
            /// 交易状态描述
            /// 对当前查询订单状态的描述和下一步操作的指引
            /// </summary>
            public string trade_state_desc = string.Empty;
            /// <summary>
            /// 商户退款单号
            /// 商户系统内部的退款单号，商户系统内部唯一，同一退款单号多次请求只退一笔。
            /// </summary>
            public string out_refund_no = string.Empty;
            /// <summary>
            /// 微信退款单号	
            /// 微信退款单号	
            /// </summary>
            public string refund_id = string.Empty;
            /// <summary>
            /// 退款金额 	
            /// 退款总金额，单位为分,可以做部分退款
            /// </summary>
            public string refund_fee = string.Empty;
            /// <summary>
            /// 应结退款金额
            /// 去掉非充值代金券退款金额后的退款金额，退款金额=申请退款金额-非充值代金券退款金额，退款金额<=申请退款金额
            /// </summary>
            public string settlement_refund_fee = string.Empty;
            /// <summary>
            /// 现金退款金额	
            /// 现金退款金额，单位为分，只能为整数，详见支付金额
            /// </summary>
            public string cash_refund_fee = string.Empty;
            /// <summary>
            /// 交易状态
            /// SUCCESS：支付成功
            /// REFUND：转入退款
            /// NOTPAY：未支付
            /// CLOSED：已关闭
            /// REVOKED：已撤销（刷卡支付）
            /// USERPAYING：用户支付中
            /// PAYERROR：支付失败(其他原因，如银行返回失败)
            /// </summary>
            public string trade_state = string.Empty;
            /// <summary>
            /// 代金券或立减优惠使用数量
            /// 代金券或立减优惠退款金额<=退款金额，退款金额-代金券或立减优惠退款金额为现金，详见支付金额或立减优惠退款金额
            /// </summary>
            public string coupon_refund_count = string.Empty;
            /// <summary>
            /// 代金券或立减优惠退款金额
            /// 代金券或立减优惠退款金额<=退款金额，退款金额-代金券或立减优惠退款金额为现金，详见支付金额或立减优惠退款金额 
            /// </summary>
            public string coupon_refund_fee = string.Empty;
        }


    }
}
