// PaymentLib.PosCScanB.CScanBPay (bank QR code) against StandIns.PayCScanBStandIn on 127.0.0.1:8242.
using System;
using System.Linq;
using PaymentLib.PosCScanB;
using StandIns;
using Xunit;

namespace PaymentLib.Tests
{
    /// <summary>
    /// Each test starts its own PayCScanBStandIn on port 8242 with the client's AppKey as its Key,
    /// and disposes it at the end. xUnit runs the tests of one class one after another, so the port
    /// is free again for the next test.
    /// </summary>
    public class CScanBPayTests
    {
        [Fact]
        public void RequestQR_ThenQuery_ReportsUnpaidUntilPaid()
        {
            const string key = "cscanb-test-key";
            using (var gw = new PayCScanBStandIn { Key = key })
            {
                gw.Start("http://127.0.0.1:8242/");
                var pay = new CScanBPay(new CScanBBaseInfo { AppKey = key, MsgSrc = "WWW.TEST.COM", MsgSrcId = "3194", QRUrl = "http://127.0.0.1:8242/", PayInfoQueryAddr = "http://127.0.0.1:8242/", NotifyUrl = "http://127.0.0.1:8249/cscanb/notify" });
                // A new bill number per test, built from MsgSrcId 3194.
                string billNo = CScanBUtil.CreateBillNo("3194");
                var rq = new RequestQR { Mid = "898340149000005", Tid = "88880001", InstMid = CScanBInstMid.InstMind, BillNo = billNo, BillDate = DateTime.Today, TotalAmount = "880", WalletOption = CScanBWalletOption.SINGLE, billDesc = "停车费" };

                var qr = pay.RequsetQR(rq);

                Assert.Equal(SuccessType.Success, qr.Type);
                var sent = gw.Received.Last();
                // The last request the server received must have Item2 true, and must carry the
                // amount and bill number as they were sent.
                Assert.True(sent.Item2);
                Assert.Equal("880", sent.Item1["totalAmount"]);
                Assert.Equal(billNo, sent.Item1["billNo"]);
                Assert.Equal(billNo, qr.OrderNumber);
                // The returned CupReserved ends with the QR code id the server recorded for this
                // bill.
                Assert.EndsWith(gw.Bills[billNo].QrCodeId, qr.CupReserved);

                var sch = new QRSch { Mid = rq.Mid, Tid = rq.Tid, InstMid = rq.InstMid, BillNo = billNo, BillDate = DateTime.Today };
                var unpaid = pay.SchQR(sch);
                // Before MarkPaid the query fails with UNPAID. The same query afterwards succeeds
                // with PAID and the bill number.
                Assert.Equal(SuccessType.Fail, unpaid.Type);
                Assert.Equal("UNPAID", unpaid.Msg);

                gw.MarkPaid(billNo);
                var paid = pay.SchQR(sch);
                Assert.Equal(SuccessType.Success, paid.Type);
                Assert.Equal("PAID", paid.Msg);
                Assert.Equal(billNo, paid.OrderNumber);
            }
        }

        [Fact]
        public void Refund_SendsTheOrdersBillNo()
        {
            const string key = "cscanb-test-key";
            using (var gw = new PayCScanBStandIn { Key = key })
            {
                gw.Start("http://127.0.0.1:8242/");
                var pay = new CScanBPay(new CScanBBaseInfo { AppKey = key, MsgSrc = "WWW.TEST.COM", MsgSrcId = "3194", QRUrl = "http://127.0.0.1:8242/", PayInfoQueryAddr = "http://127.0.0.1:8242/", NotifyUrl = "http://127.0.0.1:8249/cscanb/notify" });
                string billNo = CScanBUtil.CreateBillNo("3194");
                pay.RequsetQR(new RequestQR { Mid = "898340149000005", Tid = "88880001", InstMid = CScanBInstMid.InstMind, BillNo = billNo, BillDate = DateTime.Today, TotalAmount = "880", WalletOption = CScanBWalletOption.SINGLE, billDesc = "停车费" });
                gw.MarkPaid(billNo);

                // The refund's result is not checked; only the message the server received is.
                pay.QRRefund(new QRRefund { Mid = "898340149000005", Tid = "88880001", InstMid = CScanBInstMid.InstMind, BillNo = billNo, BillDate = DateTime.Today, RefundAmount = "880" });

                var sent = gw.Received.Last();
                Assert.Equal("bills.refund", sent.Item1["msgType"]);
                Assert.Equal(billNo, sent.Item1["billNo"]);
            }
        }
    }
}
