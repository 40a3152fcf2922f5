/*
 * Drives five car park types through ParkFactory against local HTTP servers. One ParkStandIn
 * serves YUNTUO, JHTY and KETUO for every test in the class, while ANJUBAO and FSZNY each get a
 * server that a single test starts and disposes. Enter registers a plate 150 minutes back at the
 * shared server, and each test then asks a fresh client for the bill and checks fee, time or order
 * number. The shared server keeps its entries between tests, so every test uses its own plate.
 * JHTY calls need a login first: Jhty logs in and hands the token on to each later request.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Web;
using Xunit;

namespace ParkLib.Tests
{
    // Each car park reached through ParkFactory.CreateInstance, as the parking services use it,
    // against StandIns.ParkStandIn (first 15 minutes free, then 5 yuan per started hour).
    public class ParkTests
    {
        /// <summary>
        /// Base is both the address the shared server listens on and the prefix of every YUNTUO,
        /// JHTY and KETUO url, so changing it moves both together.
        /// </summary>
        const string Base = "http://127.0.0.1:8221/";
        /// <summary>
        /// Static, so the server starts once, when the class is first used, and stays up for all
        /// its tests. Its Jhty and Ketuo credentials feed the client configs below, so client and
        /// server agree on them.
        /// </summary>
        static readonly StandIns.ParkStandIn Park = (StandIns.ParkStandIn)new StandIns.ParkStandIn().Start(Base);

        // Registers a car that entered 150 minutes ago: 3 started hours, 15 yuan.
        static string Enter(string plate)
        {
            // The time is local, in yyyy-MM-dd HH:mm:ss and URL-encoded. The response body is
            // returned because the KETUO tests read its orderNo.
            using (var wc = new WebClient())
                return wc.DownloadString(Base + "enter?plate=" + HttpUtility.UrlEncode(plate) + "&time="
                    + HttpUtility.UrlEncode(DateTime.Now.AddMinutes(-150).ToString("yyyy-MM-dd HH:mm:ss")));
        }

        /// <summary>
        /// Each call builds a new client from the given ParkBase, so tests share nothing through
        /// the client.
        /// </summary>
        static IPark Create(ParkBase b) => ParkFactory.CreateInstance(b);

        /// <summary>
        /// Looks up the YUNTUO bill of a plate, passing ok and msg straight through from
        /// GetBillInfo; the unknown-plate test reads only those two.
        /// </summary>
        static BillInfo YuntuoBill(string plate, out bool ok, out string msg)
        {
            ok = Create(new ParkBase { parkType = ParkType.YUNTUO })
                .GetBillInfo(new ReqBillInfo { url = Base + "yuntuo/bill", PlateNo = plate }, out BillInfo bill, out msg);
            return bill;
        }

        [Fact]
        public void Yuntuo_GetBillInfo_ReturnsFeeOfEntry()
        {
            Enter("粤B10001");
            var bill = YuntuoBill("粤B10001", out bool ok, out _);
            Assert.True(ok);
            Assert.Equal("粤B10001", bill.Data.CarCode);
            // 150 minutes is 2.5 hours, counted as 3 started hours at 5 yuan each, which gives 15.
            Assert.Equal(15, bill.Data.ParkingFee);
            Assert.Equal(15, bill.Data.ShouldPayValue);
            // 180 equals the 3 started hours times 60, not the 150 minutes elapsed.
            Assert.Equal(180, bill.Data.ParkingTime);
        }

        [Fact]
        public void Yuntuo_BillPay_MarksCarPaid()
        {
            Enter("粤B10002");
            var bill = YuntuoBill("粤B10002", out _, out _);
            // RecordId takes ParkingCode from the bill, so paying needs the bill lookup first.
            // Amount and PayAmount are the 15 yuan fee.
            var pay = new PaymentInfo { apiurl = Base + "yuntuo/pay", PlateNo = "粤B10002", RecordId = bill.Data.ParkingCode, Amount = 15, PayAmount = 15 };
            Assert.True(Create(new ParkBase { parkType = ParkType.YUNTUO }).BillPay(pay, out PayfinishInfo done, out _));
            Assert.Equal(10000, done.Code);
            // A second lookup after paying shows the 15 moved to PaidValue, with nothing left to
            // pay.
            bill = YuntuoBill("粤B10002", out _, out _);
            Assert.Equal(15, bill.Data.PaidValue);
            Assert.Equal(0, bill.Data.ShouldPayValue);
        }

        [Fact]
        public void Yuntuo_ThreePaysInARow_EachAnswers()
        {
            for (int i = 1; i <= 3; i++)
            {
                // For i = 1, 2 and 3 the plates end in 10013, 10014 and 10015, distinct from every
                // other plate in the class.
                string plate = "粤B1001" + (2 + i);
                Enter(plate);
                var bill = YuntuoBill(plate, out _, out _);
                var pay = new PaymentInfo { apiurl = Base + "yuntuo/pay", PlateNo = plate, RecordId = bill.Data.ParkingCode, Amount = 15, PayAmount = 15 };
                // A new client each round; the message names the round that failed.
                Assert.True(Create(new ParkBase { parkType = ParkType.YUNTUO }).BillPay(pay, out PayfinishInfo done, out _), "pay " + i);
                Assert.Equal(10000, done.Code);
            }
        }

        [Fact]
        public void Yuntuo_UnknownPlate_IsRefused()
        {
            // This plate was never entered, so the lookup fails and msg carries the server's
            // refusal text.
            YuntuoBill("粤B99999", out bool ok, out string msg);
            Assert.False(ok);
            Assert.Equal("未查询到在场车辆", msg);
        }

        /// <summary>
        /// Logs in with the credentials the shared server exposes. Returns the client together with
        /// the token that later calls must carry.
        /// </summary>
        static IPark Jhty(out string token)
        {
            var park = Create(new ParkBase { parkType = ParkType.JHTY, cid = Park.JhtyCid, usr = Park.JhtyUser, psw = Park.JhtyPsw });
            Assert.True(park.LoginToken(new PaymentInfo { apiurl = Base + "jhty/login" }, out JHTYParkInfoRes login, out _));
            token = login.token;
            return park;
        }

        /// <summary>
        /// Builds a JHTY request for one plate from the fixed ParkCode P1 and businesserCode B1,
        /// the server's sign key and the login token.
        /// </summary>
        static PaymentInfo JhtyPay(string plate, string token) => new PaymentInfo
        {
            apiurl = Base + "jhty/api", PlateNo = plate, ParkCode = "P1", businesserCode = "B1", signKey = Park.JhtySignKey, token = token
        };

        [Fact]
        public void Jhty_BillPay_ReturnsFeeOfEntry()
        {
            Enter("粤B20001");
            var park = Jhty(out string token);
            Assert.True(park.BillPay(JhtyPay("粤B20001", token), out PayfinishInfo bill, out _));
            Assert.Equal(0, bill.retCode);
            Assert.Equal("粤B20001", bill.cardNo);
            Assert.Equal(15, bill.totalFee);
            // 9000 matches 150 minutes in seconds (150 × 60), sent as a string.
            Assert.Equal("9000", bill.serviceTime);
        }

        [Fact]
        public void Jhty_ParkingFeeSale_LowersFee()
        {
            Enter("粤B20002");
            var park = Jhty(out string token);
            var sale = JhtyPay("粤B20002", token);
            // PlateType and ReduceMoney are set only on the sale request; the BillPay after it
            // uses a new request without them.
            sale.PlateType = "1";
            sale.ReduceMoney = 5;
            Assert.True(park.parkingFeeSale(sale, out _));
            Assert.True(park.BillPay(JhtyPay("粤B20002", token), out PayfinishInfo bill, out _));
            Assert.Equal(5, bill.discountFee);
            // The 5 off shows as discountFee, and the total drops from 15 to 10.
            Assert.Equal(10, bill.totalFee);
        }

        [Fact]
        public void Jhty_PayNote_ClosesOrderPaid()
        {
            Enter("粤B20003");
            var park = Jhty(out string token);
            Assert.True(park.BillPay(JhtyPay("粤B20003", token), out PayfinishInfo bill, out _));
            // PayNote closes the order by the orderNo that BillPay returned, signed with the same
            // key and token.
            var note = new PayNoteReqBody { apiurl = Base + "jhty/api", token = token, signKey = Park.JhtySignKey, OrderID = bill.orderNo };
            Assert.True(park.PayNote(note, out PayNoteRes res, out _));
            Assert.Equal(0, res.Status);
            Assert.True(park.BillPay(JhtyPay("粤B20003", token), out bill, out _));
            // Asking again after PayNote finds nothing left to pay.
            Assert.Equal(0, bill.totalFee);
        }

        static IPark Ketuo() => Create(new ParkBase { parkType = ParkType.KETUO, appid = Park.KetuoAppId, appSecret = Park.KetuoSecret });

        [Fact]
        public void Ketuo_GetBillInfo_ReturnsFeeOfEntry()
        {
            // Enter answers with JSON whose orderNo the KETUO lookup must return for the same
            // plate.
            string orderNo = (string)Newtonsoft.Json.Linq.JObject.Parse(Enter("粤B30001"))["orderNo"];
            Assert.True(Ketuo().GetBillInfo(new PaymentInfo { apiurl = Base + "ketuo/", ParkCode = "1001", PlateNo = "粤B30001" }, out PayfinishInfo bill, out _));
            Assert.Equal(0, bill.retCode);
            Assert.Equal(orderNo, bill.orderNo);
            Assert.Equal(15, bill.totalFee);
            Assert.Equal("9000", bill.serviceTime);
        }

        [Fact]
        public void Ketuo_BillPay_MarksOrderPaid()
        {
            string orderNo = (string)Newtonsoft.Json.Linq.JObject.Parse(Enter("粤B30002"))["orderNo"];
            var park = Ketuo();
            // Pays by OrderId rather than by plate; couponList is an empty JSON array.
            var pay = new PaymentInfo { apiurl = Base + "ketuo/", ParkCode = "1001", OrderId = orderNo, Amount = 15, PayAmount = 15, couponList = "[]" };
            Assert.True(park.BillPay(pay, out PayfinishInfo done, out _));
            Assert.Equal(0, done.retCode);
            // Looks the order up again by its number after payment; only success is checked.
            Assert.True(park.findPunitInfo(new FindParkInfoReq { Url = Base + "ketuo/", tradeNo = "1001", orderNo = orderNo }, out _, out _));
        }

        [Fact]
        public void Ketuo_ThreeBillsInARow_EachAnswers()
        {
            // One entry, then three lookups through three new clients, each of which must succeed.
            Enter("粤B30003");
            for (int i = 1; i <= 3; i++)
                Assert.True(Ketuo().GetBillInfo(new PaymentInfo { apiurl = Base + "ketuo/", ParkCode = "1001", PlateNo = "粤B30003" }, out _, out _), "bill " + i);
        }

        // The ANJUBAO car park: answers every lookup with two entry records.
        class AnjubaoStandIn : StandIns.StandInServer
        {
            /// <summary>
            /// Ignores the request and answers the same two records every time, so the test checks
            /// only how GetBillInfo parses result ids.
            /// </summary>
            protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
                => "{\"status\":true,\"code\":\"0\",\"message\":\"ok\",\"data\":{\"page\":\"1\",\"pageSize\":\"10\",\"pageCount\":\"1\",\"count\":\"2\","
                    + "\"result\":[{\"id\":\"7\"},{\"id\":\"8\"}]}}";
        }

        [Fact]
        public void Anjubao_GetBillInfo_ReturnsEntryRecords()
        {
            using (new AnjubaoStandIn().Start("http://127.0.0.1:8228/"))
            {
                var req = new ReqBillInfo { url = "http://127.0.0.1:8228/", PlateNo = "粤B40001", CurPage = 1, PageSize = 10 };
                Assert.True(Create(new ParkBase { parkType = ParkType.ANJUBAO, Key = "key" }).GetBillInfo(req, out BillInfo bill, out _));
                // The ids come back as strings, in the order the server listed them.
                Assert.Equal(new[] { "7", "8" }, bill.Data.result.Select(r => r.id));
            }
        }

        // The FSZNY car park: keeps each body it is posted and answers MessageCode 200.
        class FsznyStandIn : StandIns.StandInServer
        {
            /// <summary>
            /// Holds every posted body as parsed JSON; the test reads the newest through Last.
            /// </summary>
            public readonly ConcurrentQueue<Newtonsoft.Json.Linq.JObject> Received = new ConcurrentQueue<Newtonsoft.Json.Linq.JObject>();

            protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
            {
                // JObject.Parse throws on a body that is not JSON.
                Received.Enqueue(Newtonsoft.Json.Linq.JObject.Parse(body));
                // The answer carries an empty CarNo and no card number at all.
                return "{\"MessageCode\":200,\"MessageContent\":\"ok\",\"JsonParam\":{\"CarNo\":\"\",\"BeginTime\":\"" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\",\"ActualAmount\":\"0\"}}";
            }
        }

        [Fact]
        public void Fszny_UnlicensedCarOut_SendsTheCardNoOfItsEntry()
        {
            using (var gw = new FsznyStandIn())
            {
                gw.Start("http://127.0.0.1:8229/");
                var park = Create(new ParkBase { parkType = ParkType.FSZNY, appid = "fszny1", appKey = "key", appSecret = "secret" });
                var req = new ReqBillInfo { url = "http://127.0.0.1:8229", ParkCode = "1001", WatchhouseCode = "G1" };
                // The server's answer has no card number, so entry.Data.cardId can only equal the
                // CardNo the client itself sent.
                Assert.True(park.UnlicensedCarsIn(req, out BillInfo entry, out _));
                string cardNo = (string)gw.Received.Last()["CardNo"];
                Assert.Equal(cardNo, entry.Data.cardId);
                // Feeding the entry's cardId back in must make the exit request send the same
                // CardNo.
                req.CardNo = entry.Data.cardId;
                Assert.True(park.UnlicensedCarsOut(req, out _, out _));
                Assert.Equal(cardNo, (string)gw.Received.Last()["CardNo"]);
            }
        }
    }
}
