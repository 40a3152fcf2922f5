// Stand-in for the car-park systems behind ParkLib's IPark that the program selects: YUNTUO
// (GET fee query, JSON pay notice), JHTY (login token, signed GET calls "3c.pay.createorderbycarno"
// and "3c.order.discount") and KETUO (signed JSON POSTs api/wec/GetParkingPaymentInfo,
// PayParkingFee, GetOrderStatus). One car park with its own tariff: the first 15 minutes are free,
// then HourPrice (5 yuan) per started hour. A car is registered by GET/POST /enter?plate=..&time=yyyy-MM-dd HH:mm:ss;
// fees are computed from that entry time less the free time paid with (KETUO freeTime, seconds),
// discounts and payments are kept per car in memory.
// Paths: /yuntuo/..., /jhty/login, /jhty/api, /ketuo/api/wec/<Service>.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    /// <summary>
    /// Handle routes each request by its lower-cased path: /enter registers a car under its plate
    /// with a new sequential order number, replacing any earlier record for that plate, and the
    /// YUNTUO, JHTY and KETUO handlers read and change these Car records, found by plate for fee
    /// queries and by order number for payments. Tariff works on whole parked minutes: 15 minutes
    /// cost 0, 16 cost 5 and 75 cost ceil(75/60) × 5 = 10. Payable subtracts the recorded discount
    /// and payments from that fee and never goes below zero. JHTY calls are refused with resultCode
    /// 3 unless tn is a token issued by /jhty/login. KETUO amounts travel in cents.
    /// </summary>
    public class ParkStandIn : StandInServer
    {
        public string JhtyCid = "cid1", JhtyUser = "user1", JhtyPsw = "psw1", JhtySignKey = "jhtykey";
        public string KetuoAppId = "app1", KetuoSecret = "ketuosecret";

        private class Car { public string Plate, OrderNo; public DateTime Enter; public double Discount, Paid, FreeSeconds; }
        private readonly ConcurrentDictionary<string, Car> _cars = new ConcurrentDictionary<string, Car>();
        private readonly ConcurrentDictionary<string, string> _tokens = new ConcurrentDictionary<string, string>();
        private int _seq;
        /// <summary>The price of an hour begun; the CRM stand-in answers it as the park price.</summary>
        public const double HourPrice = 5;

        private static double Tariff(double minutes) => minutes <= 15 ? 0 : Math.Ceiling(minutes / 60) * HourPrice;
        private static double Minutes(Car c) => Math.Floor((DateTime.Now - c.Enter).TotalMinutes);
        // The fee of the parked time less the free time (seconds) paid with and any asked about.
        private static double Fee(Car c, double freeSeconds = 0) => Tariff(Minutes(c) - (c.FreeSeconds + freeSeconds) / 60);
        private static double Payable(Car c) => Math.Max(0, Fee(c) - c.Discount - c.Paid);
        private Car ByPlate(string plate) => plate != null && _cars.TryGetValue(plate, out var c) ? c : null;
        private Car ByOrder(string no) => _cars.Values.FirstOrDefault(c => c.OrderNo == no);
        // Dates stay text, so signed values are checked exactly as they were sent.
        private static JObject Parse(string json) =>
            JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            string raw = request.RawUrl, path = raw.Split('?')[0].ToLowerInvariant();
            var q = HttpUtility.ParseQueryString(raw.Contains("?") ? raw.Substring(raw.IndexOf('?') + 1) : "", Encoding.UTF8);
            if (path == "/enter")
            {
                var car = new Car { Plate = q["plate"], Enter = DateTime.Parse(q["time"]), OrderNo = "P" + System.Threading.Interlocked.Increment(ref _seq).ToString("D6") };
                _cars[car.Plate] = car;
                return JsonConvert.SerializeObject(new { orderNo = car.OrderNo });
            }
            if (path.StartsWith("/yuntuo/")) return request.HttpMethod == "GET" ? YuntuoBill(q) : YuntuoPay(Parse(body));
            if (path == "/jhty/login") return JhtyLogin(q);
            if (path.StartsWith("/jhty/")) return Jhty(q);
            if (path.StartsWith("/ketuo/")) return Ketuo(path.Substring(path.LastIndexOf('/') + 1), Parse(body));
            status = 404;
            return "unknown path";
        }

        private string YuntuoBill(System.Collections.Specialized.NameValueCollection q)
        {
            var c = ByPlate(q["PlateNo"]);
            if (c == null) return JsonConvert.SerializeObject(new { Code = 10001, Message = "未查询到在场车辆" });
            double.TryParse(q["ReduceMoney"], out double reduce);
            double amount = Tariff(Minutes(c)), discount = Math.Min(amount, reduce + c.Discount);
            return JsonConvert.SerializeObject(new
            {
                Code = 10000, Message = "查询成功",
                Data = new
                {
                    ParkCode = q["ParkCode"], ParkName = "StandIn Park", OwnerId = "0", PlateNo = c.Plate, RecordId = c.OrderNo,
                    InTime = c.Enter.ToString("yyyy-MM-dd HH:mm:ss"), Amount = amount, PaidAmount = c.Paid, Discount = discount,
                    PayAmount = Math.Max(0, amount - discount - c.Paid), TimeSpan = (int)Math.Ceiling(Minutes(c) / 60)
                }
            });
        }

        private string YuntuoPay(JObject b)
        {
            var c = ByOrder((string)b["RecordId"]);
            if (c == null || c.Plate != (string)b["PlateNo"]) return JsonConvert.SerializeObject(new { Code = 10003, Message = "停车记录不存在" });
            c.Paid += double.Parse((string)b["PayAmount"]);
            c.Discount += double.Parse((string)b["ReduceMoney"]);
            return JsonConvert.SerializeObject(new { Code = 10000, Message = "支付成功", Data = c.OrderNo });
        }

        private string JhtyLogin(System.Collections.Specialized.NameValueCollection q)
        {
            if (q["cid"] != JhtyCid || q["usr"] != JhtyUser || q["psw"] != JhtyPsw)
                return JsonConvert.SerializeObject(new { resultCode = 1, message = "用户名或密码错误" });
            string token = Guid.NewGuid().ToString("N");
            _tokens[token] = q["cid"];
            return JsonConvert.SerializeObject(new { resultCode = 0, message = "登录成功", token });
        }

        private string Jhty(System.Collections.Specialized.NameValueCollection q)
        {
            if (q["tn"] == null || !_tokens.ContainsKey(q["tn"])) return JsonConvert.SerializeObject(new { resultCode = 3, message = "token无效" });
            string p = q["p"];
            if (q["sn"] != SmsMasStandIn.Md5(p + JhtySignKey).ToUpper()) return JsonConvert.SerializeObject(new { resultCode = 2, message = "签名错误" });
            var req = Parse(p);
            var a = (JObject)req["attributes"];
            string serviceId = (string)req["serviceId"];
            if (serviceId == "3c.pay.notify") // the program's payment notice: closes the order paid
            {
                var o = ByOrder((string)a["orderNo"]);
                if (o == null) return JsonConvert.SerializeObject(new { serviceId, resultCode = 4, message = "订单不存在" });
                o.Paid += Payable(o);
                return JsonConvert.SerializeObject(new { serviceId, resultCode = 0, message = "支付成功" });
            }
            var c = ByPlate((string)a["carNo"]);
            if (c == null) return JsonConvert.SerializeObject(new { resultCode = 4, message = "未查询到在场车辆" });
            double coupon = a["couponType"] != null ? double.Parse((string)a["couponValue"]) : 0;
            if (serviceId == "3c.order.discount")
            {
                c.Discount += coupon;
                return JsonConvert.SerializeObject(new { serviceId, resultCode = 0, message = "打折成功" });
            }
            double fee = Tariff(Minutes(c)), discount = Math.Min(fee, c.Discount + coupon);
            var attributes = new
            {
                serviceId, retCode = 0, parkCode = (string)a["parkCode"], businesserCode = (string)a["businesserCode"], orderNo = c.OrderNo,
                cardNo = c.Plate, startTime = c.Enter.ToString("yyyy-MM-dd HH:mm:ss"), serviceTime = ((int)Minutes(c) * 60).ToString(),
                createTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), endTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                serviceFee = fee, deductFee = c.Paid, discountFee = discount, totalFee = Math.Max(0, fee - discount - c.Paid),
                validTimeLen = 15, freeMinute = 15
            };
            return JsonConvert.SerializeObject(new { serviceId, resultCode = 0, message = "下单成功", dataItems = new[] { new { objectId = c.OrderNo, operateType = "READ", attributes } } });
        }

        private string Ketuo(string service, JObject b)
        {
            string key = (string)b["key"];
            var signed = b.Properties().Where(x => x.Name != "appId" && x.Name != "key" && x.Value.Type != JTokenType.Null && x.Value.ToString() != "")
                          .OrderBy(x => x.Name, StringComparer.Ordinal).Select(x => x.Name + "=" + x.Value);
            if ((string)b["appId"] != KetuoAppId || key != SmsMasStandIn.Md5(string.Join("&", signed) + "&" + KetuoSecret).ToUpper())
                return Res(1, "签名错误", null);
            Car c;
            switch (service)
            {
                case "getparkingpaymentinfo":
                    c = ByPlate((string)b["plateNo"]);
                    if (c == null) return Res(2, "未查询到在场车辆", null);
                    return Res(0, "查询成功", KetuoData(c, (int)b["parkId"], (int)b["freeMoney"] / 100d, (int)b["freeTime"]));
                case "payparkingfee":
                    c = ByOrder((string)b["orderNo"]);
                    if (c == null) return Res(4, "订单不存在", null);
                    if (Payable(c) <= 0) return Res(3, "订单已支付", null);
                    c.Paid += ((int)b["amount"] + (int)b["freeMoney"]) / 100d;
                    c.FreeSeconds += (int)b["freeTime"];
                    return Res(0, "支付成功", KetuoData(c, (int)b["parkId"], 0, 0));
                case "getorderstatus":
                    c = ByOrder((string)b["orderNo"]);
                    if (c == null) return Res(4, "订单不存在", null);
                    return Res(0, "查询成功", new { status = c.Paid > 0 && Payable(c) <= 0 ? 1 : 0 });
            }
            return Res(9, "未知服务" + service, null);
        }

        private static object KetuoData(Car c, int parkId, double freeMoney, int freeSeconds)
        {
            double fee = Tariff(Minutes(c)), deduction = Math.Min(fee, fee - Fee(c, freeSeconds) + c.Discount + freeMoney);
            return new
            {
                parkId = parkId.ToString(), parkName = "StandIn Park", orderNo = c.OrderNo, plateNo = c.Plate, trafficId = c.OrderNo,
                entryTime = c.Enter.ToString("yyyy-MM-dd HH:mm:ss"), elapsedTime = (int)Minutes(c), payTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                totalAmount = fee * 100, deductionAmount = deduction * 100, paidAmount = c.Paid * 100,
                payable = Math.Max(0, fee - deduction - c.Paid) * 100, delayTime = 15
            };
        }

        private static string Res(int code, string msg, object data) =>
            JsonConvert.SerializeObject(new { resCode = code, resMsg = msg, data = data == null ? null : JsonConvert.SerializeObject(data) });
    }
}
