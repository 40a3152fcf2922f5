using System;
using System.Collections.Generic;
using PaymentLib.Wx;

namespace PaymentLib
{
    /// <summary>
    /// 支付入口：按 BankType 下单（GetEwm）和查询订单（Sch）。
    /// 微信支付：统一下单 POST 到 FrontPayUri，订单查询 POST 到 SchUri，XML 报文，MD5 签名（密钥 Sign）。
    /// </summary>
    public class PayLib : PayBase
    {
        private readonly PayBaseInfo _baseInfo;

        public PayLib(PayBaseInfo info)
        {
            _baseInfo = info;
        }

        /// <summary>
        /// 下单，成功时 CupReserved 为二维码链接，CupReserved2 为 JSAPI 支付参数（JSON），Msg 为 null
        /// </summary>
        public CallBackInfo GetEwm(EwmInfo info)
        {
            if (_baseInfo.BankType != BankType.WxPay)
                return new CallBackInfo { Type = SuccessType.Error, Msg = "不支持的支付类型:" + _baseInfo.BankType };
            // Config values go in first, then request values, so a request key overrides the same
            // config key. An empty request value is dropped and leaves the config value in place.
            var parms = WxParams(_baseInfo.AppPram);
            foreach (var p in WxParams(info.AppPram))
                parms[p.Key] = p.Value;
            CallBackInfo cbi = new CallBackInfo();
            // Read after merging, so out_trade_no may come from either source. If it is missing,
            // OrderNumber stays null.
            parms.TryGetValue("out_trade_no", out string orderNo);
            cbi.OrderNumber = orderNo;
            var res = WxPost(_baseInfo.FrontPayUri, parms, cbi);
            if (res == null) return cbi;
            cbi.Type = SuccessType.Success;
            cbi.Qid = res["prepay_id"];
            cbi.CupReserved = res.ContainsKey("code_url") ? res["code_url"] : "";
            // The JSAPI parameters get their own sign over these five camel-case keys, made with
            // the same key as the order. Ordinal sorting fixes the key order MakeSign iterates.
            var js = new SortedDictionary<string, string>(StringComparer.Ordinal);
            // Requires an appid in the config or request (Appid in any case). Without it this line
            // throws KeyNotFoundException.
            js["appId"] = parms["appid"];
            js["timeStamp"] = Ten.TenpayUtil.UnixStamp().ToString();
            js["nonceStr"] = CommonUtil.CreateNoncestr(32);
            js["package"] = "prepay_id=" + res["prepay_id"];
            js["signType"] = "MD5";
            js["paySign"] = CommonUtil.MakeSign(js, _baseInfo.Sign);
            cbi.CupReserved2 = Newtonsoft.Json.JsonConvert.SerializeObject(js);
            return cbi;
        }

        /// <summary>
        /// 查询订单，已支付为 Success（OrderAmount、Qid、RespTime），未支付为 Fail（Msg 为交易状态）
        /// </summary>
        public CallBackInfo Sch(SchInfo info)
        {
            if (_baseInfo.BankType != BankType.WxPay)
                return new CallBackInfo { Type = SuccessType.Error, Msg = "不支持的支付类型:" + _baseInfo.BankType };
            var parms = new SortedDictionary<string, string>(StringComparer.Ordinal);
            // Only the account identifiers come from config. Trade type and other order fields
            // stay out of the query.
            foreach (var p in WxParams(_baseInfo.AppPram))
                if (p.Key == "appid" || p.Key == "sub_appid" || p.Key == "sub_mch_id")
                    parms[p.Key] = p.Value;
            foreach (var p in WxParams(info.AppPram))
                parms[p.Key] = p.Value;
            // Set after the request values, so any caller-supplied nonce_str is replaced.
            parms["nonce_str"] = CommonUtil.CreateNoncestr(32);
            CallBackInfo cbi = new CallBackInfo { OrderNumber = info.OrderNumber };
            var res = WxPost(_baseInfo.SchUri, parms, cbi);
            if (res == null) return cbi;
            string state = res.ContainsKey("trade_state") ? res["trade_state"] : "";
            if (state == "SUCCESS")
            {
                cbi.Type = SuccessType.Success;
                cbi.OrderNumber = res["out_trade_no"];
                cbi.Qid = res["transaction_id"];
                // total_fee is in fen, the same unit as OrderAmount: "1250" means 12.50.
                cbi.OrderAmount = Convert.ToInt32(res["total_fee"]);
                // time_end must have exactly the form yyyyMMddHHmmss, or ParseExact throws
                // FormatException. The result carries no time zone.
                cbi.RespTime = DateTime.ParseExact(res["time_end"], "yyyyMMddHHmmss", System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                cbi.Type = SuccessType.Fail;
                cbi.Msg = state;
            }
            return cbi;
        }

        /// <summary>
        /// 把调用方的参数名（Appid, Out_trade_no, Productid ...）转为微信的字段名，去掉空值和内部标记 UsedType
        /// </summary>
        private static SortedDictionary<string, string> WxParams(IDictionary<string, string> appPram)
        {
            var res = new SortedDictionary<string, string>(StringComparer.Ordinal);
            if (appPram == null) return res;
            foreach (var p in appPram)
            {
                // Keys are lower-cased, e.g. Out_trade_no becomes out_trade_no. Two keys differing
                // only in case collapse, and the later one wins.
                string k = p.Key.ToLowerInvariant();
                if (k == "usedtype" || string.IsNullOrEmpty(p.Value)) continue;
                res[k == "productid" ? "product_id" : k] = p.Value;
            }
            return res;
        }

        /// <summary>
        /// 签名、POST、验签；通讯或业务失败时填 cbi（Error + Msg）并返回 null
        /// </summary>
        private SortedDictionary<string, string> WxPost(string uri, SortedDictionary<string, string> parms, CallBackInfo cbi)
        {
            // mch_id and sign are written into the caller's dictionary. The sign must be computed
            // last, after every other field is in place.
            parms["mch_id"] = _baseInfo.MerId;
            parms["sign"] = CommonUtil.MakeSign(parms, _baseInfo.Sign);
            SortedDictionary<string, string> res;
            try
            {
                // Parsing is inside the try, so malformed XML is reported the same way as a
                // network error.
                res = CommonUtil.FromXml(CommonUtil.Post(uri, CommonUtil.ToXml(parms), "text/xml; charset=utf-8"));
            }
            catch (Exception ex)
            {
                log.Info("微信支付请求失败", uri, ex.Message);
                cbi.Type = SuccessType.Error;
                cbi.Msg = "请求失败:" + ex.Message;
                return null;
            }
            // This check runs before the signature check, so an unsigned error reply still yields
            // its return_msg.
            if (!res.ContainsKey("return_code") || res["return_code"] != "SUCCESS")
            {
                log.Info("微信支付返回结果", res);
                cbi.Type = SuccessType.Error;
                cbi.Msg = res.ContainsKey("return_msg") ? res["return_msg"] : "通讯失败";
                return null;
            }
            // The signature is verified before result_code, so business fields are only ever read
            // from signed replies.
            if (!CommonUtil.CheckSign(res, _baseInfo.Sign))
            {
                log.Info("微信支付返回签名错误", res);
                cbi.Type = SuccessType.Error;
                cbi.Msg = "返回报文签名错误";
                return null;
            }
            if (!res.ContainsKey("result_code") || res["result_code"] != "SUCCESS")
            {
                log.Info("微信支付返回结果", res);
                // A business refusal is Fail, while transport, format and signature problems above
                // are Error.
                cbi.Type = SuccessType.Fail;
                cbi.Msg = res.ContainsKey("err_code_des") ? res["err_code_des"] : res.ContainsKey("err_code") ? res["err_code"] : "业务失败";
                return null;
            }
            return res;
        }
    }
}
