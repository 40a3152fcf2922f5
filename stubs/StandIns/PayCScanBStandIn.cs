// Stand-in for the UnionPay C-scan-B (bank QR code) gateway that PaymentLib.PosCScanB.CScanBPay
// posts to (its QRUrl and PayInfoQueryAddr): JSON bodies with msgType bills.getQRCode / bills.query / bills.closeQRCode,
// signed with MD5 over the sorted k=v&... string followed by the key. It checks the signature it is
// sent, keeps the bills in memory, answers getQRCode with a QR code, and reports every bill UNPAID
// until the test's own MarkPaid call. Key: property Key (default from the environment variable CSCANB_KEY).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;

namespace StandIns
{
    public class PayCScanBStandIn : StandInServer
    {
        public class Bill
        {
            public string BillNo, BillDate, Mid, Tid, InstMid, TotalAmount, QrCodeId, PayTime, MerOrderId;
            public bool Paid, Closed;
        }

        public string Key = Environment.GetEnvironmentVariable("CSCANB_KEY") ?? "";
        public readonly ConcurrentDictionary<string, Bill> Bills = new ConcurrentDictionary<string, Bill>();
        /// <summary>Every request received (fields, whether its signature was valid).</summary>
        public readonly ConcurrentQueue<Tuple<Dictionary<string, string>, bool>> Received = new ConcurrentQueue<Tuple<Dictionary<string, string>, bool>>();

        public void MarkPaid(string billNo)
        {
            var b = Bills[billNo];
            b.PayTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            b.MerOrderId = "3194" + DateTime.Now.ToString("yyyyMMddHHmmss") + new Random().Next(1000, 9999);
            b.Paid = true;
        }

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            var req = JsonConvert.DeserializeObject<Dictionary<string, string>>(body);
            bool signOk = req.ContainsKey("sign") && string.Equals(req["sign"], Sign(req, Key), StringComparison.OrdinalIgnoreCase);
            Received.Enqueue(Tuple.Create(req, signOk));
            var res = new Dictionary<string, string>();
            foreach (var k in new[] { "msgType", "msgSrc", "mid", "tid", "instMid" })
                res[k] = Get(req, k);
            res["responseTimeStamp"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            if (!signOk) return Answer(res, "SIGN_ERROR", "签名错误");
            Bill b;
            switch (Get(req, "msgType"))
            {
                case "bills.getQRCode":
                    string missing = new[] { "mid", "tid", "instMid", "billNo", "billDate", "totalAmount" }.FirstOrDefault(k => Get(req, k) == "");
                    int amount;
                    if (missing != null || !int.TryParse(req["totalAmount"], out amount) || amount <= 0)
                        return Answer(res, "INVALID_PARAM", "参数错误:" + (missing ?? "totalAmount"));
                    b = Bills.GetOrAdd(req["billNo"], k => new Bill { BillNo = k, BillDate = req["billDate"], Mid = req["mid"], Tid = req["tid"], InstMid = req["instMid"], TotalAmount = req["totalAmount"], QrCodeId = DateTime.Now.ToString("yyMMdd") + Guid.NewGuid().ToString("N").Substring(0, 16) });
                    if (b.Paid) return Answer(res, "DUP_ORDER", "账单已支付");
                    Fill(res, b);
                    res["billQRCode"] = "https://qr.chinaums.com/bills/qrCode.do?id=" + b.QrCodeId;
                    return Answer(res, "SUCCESS", "查询成功");
                case "bills.query":
                    if (!Bills.TryGetValue(Get(req, "billNo"), out b) || b.BillDate != Get(req, "billDate"))
                        return Answer(res, "BILL_NOT_FOUND", "账单不存在");
                    Fill(res, b);
                    res["billStatus"] = b.Paid ? "PAID" : b.Closed ? "CLOSED" : "UNPAID";
                    if (b.Paid)
                        res["billPayment"] = JsonConvert.SerializeObject(new Dictionary<string, string> { { "merOrderId", b.MerOrderId }, { "totalAmount", b.TotalAmount }, { "payTime", b.PayTime }, { "status", "TRADE_SUCCESS" } });
                    return Answer(res, "SUCCESS", "查询成功");
                case "bills.closeQRCode":
                    b = Bills.Values.FirstOrDefault(x => x.QrCodeId == Get(req, "qrCodeId"));
                    if (b == null) return Answer(res, "QRCODE_NOT_FOUND", "二维码不存在");
                    b.Closed = true;
                    res["qrCodeId"] = b.QrCodeId;
                    return Answer(res, "SUCCESS", "关闭成功");
                default:
                    return Answer(res, "NOT_SUPPORTED", "不支持的消息类型");
            }
        }

        private static void Fill(Dictionary<string, string> res, Bill b)
        {
            res["billNo"] = b.BillNo;
            res["billDate"] = b.BillDate;
            res["totalAmount"] = b.TotalAmount;
            res["qrCodeId"] = b.QrCodeId;
        }

        /// <summary>Signs the answer; billPayment goes out as a nested object, signed as its JSON text.</summary>
        private string Answer(Dictionary<string, string> res, string errCode, string errMsg)
        {
            res["errCode"] = errCode;
            res["errMsg"] = errMsg;
            res["sign"] = Sign(res, Key);
            var json = res.ToDictionary(p => p.Key, p => p.Key == "billPayment" ? (object)new Newtonsoft.Json.Linq.JRaw(p.Value) : p.Value);
            return JsonConvert.SerializeObject(json);
        }

        private static string Get(Dictionary<string, string> d, string k)
        {
            string v;
            return d.TryGetValue(k, out v) && v != null ? v : "";
        }

        public static string Sign(Dictionary<string, string> d, string key)
        {
            var s = string.Join("&", d.Where(p => p.Key != "sign" && !string.IsNullOrEmpty(p.Value)).OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value)) + key;
            using (var md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("X2")));
        }
    }
}
