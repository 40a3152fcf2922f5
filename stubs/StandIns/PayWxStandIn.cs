// Stand-in for WeChat Pay's API (https://api.mch.weixin.qq.com): /pay/unifiedorder, /pay/orderquery
// and /secapi/pay/refund, XML bodies with the MD5 signature of the merchant key. It checks the signature it
// is sent, keeps the orders in memory, answers a unified order with a prepay id and a QR code link,
// and reports every order NOTPAY until the test's own MarkPaid call (in the process, or POST /markpaid?out_trade_no=..
// over HTTP); only a paid order is refunded. Key: property Key (default from the environment variable WXPAY_KEY).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace StandIns
{
    public class PayWxStandIn : StandInServer
    {
        public class Order
        {
            public string OutTradeNo, MchId, AppId, PrepayId, TransactionId, TimeEnd, TradeType;
            public int TotalFee, RefundFee;
            public bool Paid;
        }

        public string Key = Environment.GetEnvironmentVariable("WXPAY_KEY") ?? "";
        public readonly ConcurrentDictionary<string, Order> Orders = new ConcurrentDictionary<string, Order>();
        /// <summary>Every request received (path, fields, whether its signature was valid).</summary>
        public readonly ConcurrentQueue<Tuple<string, Dictionary<string, string>, bool>> Received = new ConcurrentQueue<Tuple<string, Dictionary<string, string>, bool>>();

        public void MarkPaid(string outTradeNo)
        {
            var o = Orders[outTradeNo];
            o.TransactionId = "42" + DateTime.Now.ToString("yyyyMMddHHmmss") + new Random().Next(100000, 999999);
            o.TimeEnd = DateTime.Now.ToString("yyyyMMddHHmmss");
            o.Paid = true;
        }

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            contentType = "text/xml; charset=utf-8";
            if (request.Url.AbsolutePath.EndsWith("/markpaid"))
            {
                if (!Orders.ContainsKey(request.QueryString["out_trade_no"] ?? "")) { status = 404; return "ORDERNOTEXIST"; }
                MarkPaid(request.QueryString["out_trade_no"]);
                return "SUCCESS";
            }
            var req = new Dictionary<string, string>();
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(body);
            foreach (XmlNode n in doc.DocumentElement.ChildNodes)
                if (n is XmlElement) req[n.Name] = n.InnerText;
            // The signature is always checked as the MD5 signature, and a sign_type field is just
            // one more signed field. WeChat Pay also accepts HMAC-SHA256 signatures when sign_type
            // names them, and those fail here.
            bool signOk = req.ContainsKey("sign") && req["sign"] == Sign(req, Key);
            Received.Enqueue(Tuple.Create(request.Url.AbsolutePath, req, signOk));
            if (!signOk)
                return Xml(new Dictionary<string, string> { { "return_code", "FAIL" }, { "return_msg", "签名错误" } });

            var res = new Dictionary<string, string> { { "return_code", "SUCCESS" }, { "return_msg", "OK" } };
            res["appid"] = Get(req, "appid");
            res["mch_id"] = Get(req, "mch_id");
            res["nonce_str"] = Guid.NewGuid().ToString("N");
            string orderNo = Get(req, "out_trade_no");
            Order o;
            if (request.Url.AbsolutePath.EndsWith("/pay/unifiedorder"))
            {
                string missing = new[] { "appid", "mch_id", "body", "out_trade_no", "total_fee", "notify_url", "trade_type" }.FirstOrDefault(k => Get(req, k) == "");
                int fee;
                if (missing == null && Get(req, "trade_type") == "JSAPI" && Get(req, "openid") == "") missing = "openid";
                if (missing != null || !int.TryParse(req["total_fee"], out fee) || fee <= 0)
                    return Fail(res, "PARAM_ERROR", "参数错误:" + (missing ?? "total_fee"));
                o = Orders.GetOrAdd(orderNo, k => new Order { OutTradeNo = k, MchId = req["mch_id"], AppId = req["appid"], TotalFee = fee, TradeType = req["trade_type"], PrepayId = "wx" + DateTime.Now.ToString("ddHHmmss") + Guid.NewGuid().ToString("N").Substring(0, 16) });
                if (o.Paid) return Fail(res, "ORDERPAID", "该订单已支付");
                if (o.TotalFee != fee) return Fail(res, "INVALID_REQUEST", "参数错误,订单金额与原订单不一致");
                res["result_code"] = "SUCCESS";
                res["trade_type"] = req["trade_type"];
                res["prepay_id"] = o.PrepayId;
                res["code_url"] = "weixin://wxpay/bizpayurl?pr=" + o.PrepayId.Substring(o.PrepayId.Length - 7);
            }
            else if (request.Url.AbsolutePath.EndsWith("/pay/orderquery"))
            {
                if (!Orders.TryGetValue(orderNo, out o) && Get(req, "transaction_id") != "")
                    o = Orders.Values.FirstOrDefault(x => x.TransactionId == req["transaction_id"]);
                if (o == null) return Fail(res, "ORDERNOTEXIST", "订单不存在");
                res["result_code"] = "SUCCESS";
                res["out_trade_no"] = o.OutTradeNo;
                res["total_fee"] = o.TotalFee.ToString();
                res["trade_type"] = o.TradeType;
                // trade_state stays SUCCESS after a refund here, while WeChat Pay reports REFUND
                // for an order that has refunds.
                res["trade_state"] = o.Paid ? "SUCCESS" : "NOTPAY";
                res["trade_state_desc"] = o.Paid ? "支付成功" : "订单未支付";
                if (o.Paid)
                {
                    res["transaction_id"] = o.TransactionId;
                    res["time_end"] = o.TimeEnd;
                }
            }
            else if (request.Url.AbsolutePath.EndsWith("/secapi/pay/refund"))
            {
                // The merchant API certificate that WeChat Pay requires on a /secapi/pay/refund
                // connection is not asked for here, and a repeated out_refund_no is not
                // recognised: WeChat Pay treats it as the same refund, but each call here adds
                // refund_fee to RefundFee again.
                int fee;
                if (!Orders.TryGetValue(orderNo, out o)) return Fail(res, "ORDERNOTEXIST", "订单不存在");
                if (!o.Paid) return Fail(res, "TRADE_STATE_ERROR", "订单状态错误");
                if (!int.TryParse(Get(req, "refund_fee"), out fee) || fee <= 0 || o.RefundFee + fee > o.TotalFee)
                    return Fail(res, "INVALID_REQUEST", "退款金额大于支付金额");
                o.RefundFee += fee;
                res["result_code"] = "SUCCESS";
                res["out_trade_no"] = o.OutTradeNo;
                res["transaction_id"] = o.TransactionId;
                res["out_refund_no"] = Get(req, "out_refund_no");
                res["refund_id"] = "50" + DateTime.Now.ToString("yyyyMMddHHmmss") + o.RefundFee;
                res["refund_fee"] = fee.ToString();
                res["total_fee"] = o.TotalFee.ToString();
            }
            else
            {
                status = 404;
                return "";
            }
            return Xml(res);
        }

        private string Fail(Dictionary<string, string> res, string code, string des)
        {
            res["result_code"] = "FAIL";
            res["err_code"] = code;
            res["err_code_des"] = des;
            return Xml(res);
        }

        private string Xml(Dictionary<string, string> res)
        {
            if (res["return_code"] == "SUCCESS") res["sign"] = Sign(res, Key);
            var sb = new StringBuilder("<xml>");
            foreach (var p in res)
                sb.Append('<').Append(p.Key).Append("><![CDATA[").Append(p.Value).Append("]]></").Append(p.Key).Append('>');
            return sb.Append("</xml>").ToString();
        }

        private static string Get(Dictionary<string, string> d, string k)
        {
            string v;
            return d.TryGetValue(k, out v) ? v : "";
        }

        /// <summary>MD5 over the non-empty fields but sign, sorted by name, joined k=v&amp;..., then &amp;key=.</summary>
        public static string Sign(Dictionary<string, string> d, string key)
        {
            var s = string.Join("&", d.Where(p => p.Key != "sign" && p.Value != "").OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value)) + "&key=" + key;
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("X2")));
        }
    }
}
