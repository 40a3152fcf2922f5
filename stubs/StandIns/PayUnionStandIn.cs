// Stand-in for the UnionPay online (全渠道) back-end transaction and single-query addresses that
// PaymentLib.WTZPay.WTZPays posts to (BackTransUrl, SingleQueryUrl): form-encoded requests signed
// SHA256withRSA over the SHA-256 hex of the sorted k=v&... string, card number RSA-encrypted with the
// bank's encryption certificate. It checks the merchant's signature (MerchantCertPath, .cer),
// decrypts accNo with the bank key, keeps orders in memory and signs its answers with the bank key
// (BankPfxPath/BankPfxPwd). A consume (txnType 01) is answered 05 (in progress) and a query reports
// origRespCode 05 until the test's own MarkPaid call. Defaults from UNIONPAY_MERCHANT_CER,
// UNIONPAY_BANK_PFX, UNIONPAY_BANK_PFX_PWD.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;

namespace StandIns
{
    public class PayUnionStandIn : StandInServer
    {
        public class Order
        {
            public string OrderId, TxnAmt, TxnTime, QueryId, AccNo, PhoneNo, SmsCode;
            public bool Paid;
        }

        public string MerchantCertPath = Environment.GetEnvironmentVariable("UNIONPAY_MERCHANT_CER");
        public string BankPfxPath = Environment.GetEnvironmentVariable("UNIONPAY_BANK_PFX");
        public string BankPfxPwd = Environment.GetEnvironmentVariable("UNIONPAY_BANK_PFX_PWD");
        public readonly ConcurrentDictionary<string, Order> Orders = new ConcurrentDictionary<string, Order>();
        /// <summary>Every request received (fields, whether its signature was valid).</summary>
        public readonly ConcurrentQueue<Tuple<Dictionary<string, string>, bool>> Received = new ConcurrentQueue<Tuple<Dictionary<string, string>, bool>>();

        public void MarkPaid(string orderId)
        {
            Orders[orderId].Paid = true;
        }

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            contentType = "text/plain; charset=utf-8";
            var merchant = new X509Certificate2(MerchantCertPath);
            var bank = new X509Certificate2(BankPfxPath, BankPfxPwd, X509KeyStorageFlags.Exportable);
            var req = new Dictionary<string, string>();
            foreach (var part in body.Split('&'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0) req[part.Substring(0, eq)] = HttpUtility.UrlDecode(part.Substring(eq + 1), Encoding.UTF8);
            }
            bool signOk = false;
            try
            {
                signOk = Get(req, "certId") == Serial(merchant) && merchant.GetRSAPublicKey().VerifyData(Digest(req),
                    Convert.FromBase64String(req["signature"]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            }
            catch (Exception) { }
            Received.Enqueue(Tuple.Create(req, signOk));

            var res = new Dictionary<string, string>();
            foreach (var k in new[] { "version", "encoding", "signMethod", "txnType", "txnSubType", "bizType", "accessType", "merId", "orderId", "txnTime" })
                if (req.ContainsKey(k)) res[k] = req[k];
            Order o;
            if (!signOk)
                Code(res, "11", "验证签名失败");
            else if (Get(req, "txnType") == "01")
            {
                string accNo = null;
                if (Get(req, "encryptCertId") == Serial(bank))
                    try { accNo = Encoding.UTF8.GetString(bank.GetRSAPrivateKey().Decrypt(Convert.FromBase64String(req["accNo"]), RSAEncryptionPadding.Pkcs1)); }
                    catch (Exception) { }
                long amt;
                if (string.IsNullOrEmpty(accNo) || !long.TryParse(Get(req, "txnAmt"), out amt) || amt <= 0 || Get(req, "orderId") == "")
                    Code(res, "30", "报文格式错误");
                else
                {
                    var info = CustomerInfo(Get(req, "customerInfo"), bank);
                    o = Orders.GetOrAdd(req["orderId"], k => new Order { OrderId = k, TxnAmt = req["txnAmt"], TxnTime = req["txnTime"], QueryId = DateTime.Now.ToString("yyyyMMddHHmmss") + new Random().Next(100000, 999999), AccNo = accNo });
                    o.PhoneNo = Get(info, "phoneNo");
                    // The SMS code is stored but never compared, so any code, or none, gives the
                    // same answer. UnionPay checks the SMS code on a consume that carries one.
                    o.SmsCode = Get(info, "smsCode");
                    res["txnAmt"] = o.TxnAmt;
                    res["queryId"] = o.QueryId;
                    Code(res, o.Paid ? "00" : "05", o.Paid ? "成功" : "交易处理中");
                }
            }
            else if (Get(req, "txnType") == "00")
            {
                // The original is looked up by orderId alone, and merId and txnTime are ignored.
                // UnionPay's single query identifies it by merId, orderId and txnTime together, so
                // a query with another txnTime still finds the order here.
                if (!Orders.TryGetValue(Get(req, "orderId"), out o))
                    Code(res, "34", "查无此交易");
                else
                {
                    res["txnTime"] = o.TxnTime;
                    res["txnAmt"] = o.TxnAmt;
                    res["queryId"] = o.QueryId;
                    res["origRespCode"] = o.Paid ? "00" : "05";
                    res["origRespMsg"] = o.Paid ? "成功" : "交易处理中";
                    Code(res, "00", "成功");
                }
            }
            else
                Code(res, "12", "交易类型不支持");

            res["certId"] = Serial(bank);
            res["signature"] = Convert.ToBase64String(bank.GetRSAPrivateKey().SignData(Digest(res), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            return string.Join("&", res.Select(p => p.Key + "=" + HttpUtility.UrlEncode(p.Value, Encoding.UTF8)));
        }

        private static void Code(Dictionary<string, string> res, string code, string msg)
        {
            res["respCode"] = code;
            res["respMsg"] = msg;
        }

        /// <summary>customerInfo: Base64 of {k=v&amp;...}, with encryptedInfo RSA-encrypted for the bank.</summary>
        private static Dictionary<string, string> CustomerInfo(string b64, X509Certificate2 bank)
        {
            var res = new Dictionary<string, string>();
            if (b64 == "") return res;
            string s = Encoding.UTF8.GetString(Convert.FromBase64String(b64));
            foreach (var part in s.Substring(1, s.Length - 2).Split('&'))
            {
                int eq = part.IndexOf('=');
                if (eq > 0) res[part.Substring(0, eq)] = part.Substring(eq + 1);
            }
            string enc;
            if (res.TryGetValue("encryptedInfo", out enc))
                foreach (var part in Encoding.UTF8.GetString(bank.GetRSAPrivateKey().Decrypt(Convert.FromBase64String(enc), RSAEncryptionPadding.Pkcs1)).Split('&'))
                {
                    int eq = part.IndexOf('=');
                    if (eq > 0) res[part.Substring(0, eq)] = part.Substring(eq + 1);
                }
            return res;
        }

        private static byte[] Digest(Dictionary<string, string> d)
        {
            string link = string.Join("&", d.Where(p => p.Key != "signature").OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
            using (var sha = SHA256.Create())
                return Encoding.UTF8.GetBytes(string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(link)).Select(b => b.ToString("x2"))));
        }

        /// <summary>The certificate's serial number in decimal.</summary>
        private static string Serial(X509Certificate2 c)
        {
            return BigInteger.Parse("0" + c.SerialNumber, NumberStyles.HexNumber).ToString();
        }

        private static string Get(Dictionary<string, string> d, string k)
        {
            string v;
            return d.TryGetValue(k, out v) && v != null ? v : "";
        }
    }
}
