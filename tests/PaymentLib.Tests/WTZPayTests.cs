// PaymentLib.WTZPay.WTZPays (UnionPay online, RSA) against StandIns.PayUnionStandIn on 127.0.0.1:8243,
// with a merchant signing certificate and a bank certificate made here.
using System;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using PaymentLib.WTZPay;
using StandIns;
using Xunit;

namespace PaymentLib.Tests
{
    /// <summary>
    /// Runs a consume payment and two order queries through WTZPays against a local gateway, using
    /// key material generated fresh in a temporary directory on each run.
    /// </summary>
    public class WTZPayTests
    {
        /// <summary>Writes name.pfx (key + certificate, password "000000") and name.cer.</summary>
        private static void MakeCert(string dir, string name, long serial)
        {
            // Each call makes a new 2048-bit RSA key pair, so the two certificates never share a
            // key.
            var gen = new RsaKeyPairGenerator();
            gen.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            AsymmetricCipherKeyPair kp = gen.GenerateKeyPair();
            var cg = new X509V3CertificateGenerator();
            // Self-signed: issuer and subject are the same name, and the certificate is signed
            // with its own private key.
            var dn = new X509Name("CN=" + name);
            cg.SetSerialNumber(BigInteger.ValueOf(serial));
            cg.SetIssuerDN(dn);
            cg.SetSubjectDN(dn);
            // Valid from a day earlier, so a small clock difference cannot make the certificate
            // not yet valid.
            cg.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            cg.SetNotAfter(DateTime.UtcNow.AddYears(1));
            cg.SetPublicKey(kp.Public);
            X509Certificate cert = cg.Generate(new Asn1SignatureFactory("SHA256WithRSA", kp.Private));
            var store = new Pkcs12StoreBuilder().Build();
            // The PKCS#12 entry holds the private key under the alias name, with the single
            // certificate as its chain.
            store.SetKeyEntry(name, new AsymmetricKeyEntry(kp.Private), new[] { new X509CertificateEntry(cert) });
            using (var fs = File.Create(Path.Combine(dir, name + ".pfx")))
                store.Save(fs, "000000".ToCharArray(), new SecureRandom());
            // The .cer file holds only the DER-encoded certificate, without the key.
            File.WriteAllBytes(Path.Combine(dir, name + ".cer"), cert.GetEncoded());
        }

        [Fact]
        public void Consume_ThenQuery_ReportsUnpaidUntilPaid()
        {
            string dir = Path.Combine(Path.GetTempPath(), "wtz" + Guid.NewGuid().ToString("N"));
            string bankDir = Path.Combine(dir, "bank");
            Directory.CreateDirectory(bankDir);
            MakeCert(dir, "merchant", 69001);
            MakeCert(bankDir, "bank", 69002);
            // The gateway gets merchant.cer and bank.pfx, while the client gets merchant.pfx to
            // sign with, bank.cer as EncryptCert and the bank directory as ValidateCertDir.
            using (var gw = new PayUnionStandIn { MerchantCertPath = Path.Combine(dir, "merchant.cer"), BankPfxPath = Path.Combine(bankDir, "bank.pfx"), BankPfxPwd = "000000" })
            {
                gw.Start("http://127.0.0.1:8243/");
                var pays = new WTZPays(new WTZBaseInfo
                {
                    Version = "5.1.0", Encoding = "UTF-8", MerId = "777290058110048", ChannelType = WTZ_ChannelType.Web,
                    FrontUrl = "http://127.0.0.1/front", BackUrl = "http://127.0.0.1/back",
                    BackTransUrl = "http://127.0.0.1:8243/gateway/api/backTransReq.do", SingleQueryUrl = "http://127.0.0.1:8243/gateway/api/queryTrans.do",
                    SignCertPath = Path.Combine(dir, "merchant.pfx"), SignCertPwd = "000000",
                    ValidateCertDir = bankDir, EncryptCert = Path.Combine(bankDir, "bank.cer"), MiddleCert = "", RootCert = ""
                });
                string orderId = "W" + DateTime.Now.ToString("yyyyMMddHHmmssfff");
                // Kept so the query sends the same OrderId and TxnTime as the payment.
                DateTime txnTime = DateTime.Now;
                var pay = pays.WTZPay(new WTZPayInfo
                {
                    OrderId = orderId, TxnTime = txnTime, TxnAmt = "1999", SignMethod = "01", TxnType = WTZ_txnType.Consume, TxnSubType = "01",
                    BizType = WTZ_bizType.Consume, AccessType = 0, accNo = "6216261000000000018", phoneNo = "13552535506", smsCode = "111111"
                });

                // A consume the gateway accepted is reported as Wait, not Success.
                Assert.Equal(SuccessType.Wait, pay.Type);
                var sent = gw.Received.Last();
                Assert.True(sent.Item2);
                Assert.Equal("1999", sent.Item1["txnAmt"]);
                Assert.Equal(orderId, sent.Item1["orderId"]);
                // Card number and phone are checked in the gateway's stored order, not in the
                // recorded request fields.
                Assert.Equal("6216261000000000018", gw.Orders[orderId].AccNo);
                Assert.Equal("13552535506", gw.Orders[orderId].PhoneNo);

                var sch = new WTZSchInfo { OrderId = orderId, TxnTime = txnTime, SignMethod = "01", TxnType = WTZ_txnType.Query, TxnSubType = "00", BizType = WTZ_bizType.Query, AccessType = 0 };
                var unpaid = pays.WTZSch(sch);
                // Before MarkPaid the query yields Fail but still carries the order id.
                Assert.Equal(SuccessType.Fail, unpaid.Type);
                Assert.Equal(orderId, unpaid.OrderNumber);

                gw.MarkPaid(orderId);
                var paid = pays.WTZSch(sch);
                Assert.Equal(SuccessType.Success, paid.Type);
                // TxnAmt sent as the string 1999 comes back as the number 1999, and Qid equals the
                // gateway's QueryId for the order.
                Assert.Equal(1999, paid.OrderAmount);
                Assert.Equal(gw.Orders[orderId].QueryId, paid.Qid);
            }
        }
    }
}
