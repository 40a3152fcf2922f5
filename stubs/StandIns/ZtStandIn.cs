// Stand-in for the TELVOTIX partner platform (the ZT middle platform) behind BravaLia's
// BFPLATZTManager.apiBaseRequest (Web.config BfplatzZTApiBaseUrl): a POST to any path with
// ?op=<op>&verifycode=<MD5(secret + body + secret), upper case>&m_AuthId=.. and the body
// {"version","timestamp","format","data":{...}} answers {"RetCode","RetMsg","Data"}. The operations the
// program calls: the member's online orders (TELVOTIX.B2CWEB.ORDERLIST.QUERY, ...ORDERINFO.QUERY) and the
// duty-free pick-up flights of an identity (TELVOTIX.B2C.DUTYFREE.UNDELIVEREDLIST.QUERY, ...UNDELIVERED.UPDATE,
// ...UNDELIVEREDHISTORY.QUERY). The secret is Secret (Web.config TelvotixZTApiAppSecret).
// Orders and flights are put in with a plain POST /order (an order: userId, orderNo, storeId, orderStatus,
// orderType, payStatus, ...) or POST /flight (idNo, passengerName, flightNo, flightDate, pickupNo, orderNo,
// leaveType, ...); an update changes the flight kept and adds a history entry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class ZtStandIn : StandInServer
    {
        public string Secret = "ztsecret";

        private readonly List<JObject> _orders = new List<JObject>(), _flights = new List<JObject>(), _history = new List<JObject>();

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            string path = request.Url.AbsolutePath;
            lock (_orders)
            {
                if (path == "/order" || path == "/flight")
                {
                    (path == "/order" ? _orders : _flights).Add(Parse(body));
                    return Answer("0", "", null);
                }
                string sign = SmsMasStandIn.Md5(Secret + body + Secret).ToUpper();
                if (sign != request.QueryString["verifycode"]) return Answer("1", "签名错误", null);
                var d = Parse(body)["data"] as JObject;
                if (d == null) return Answer("2", "请求参数非法", null);
                return Dispatch(request.QueryString["op"] ?? "", d);
            }
        }

        private static JObject Parse(string json) =>
            JsonConvert.DeserializeObject<JObject>(json, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });

        private static string Answer(string code, string msg, object data) =>
            JsonConvert.SerializeObject(new { RetCode = code, RetMsg = msg, SubRetCode = code, SubRetMsg = msg, TimeSamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), Data = data });

        private static string S(JToken o, string k) => (string)o[k] ?? "";

        // A filter sent empty matches every value.
        private static bool Match(JToken o, JObject d, string k, string dk = null) => S(d, dk ?? k) == "" || S(o, k) == S(d, dk ?? k);

        private string Dispatch(string op, JObject d)
        {
            switch (op)
            {
                case "TELVOTIX.B2CWEB.ORDERLIST.QUERY":
                    {
                        int size = (int?)d["pageSize"] ?? 10, page = Math.Max((int?)d["pageNo"] ?? 1, 1);
                        var list = _orders.Where(o => S(o, "userId") == S(d, "userId") && Match(o, d, "orderStatus") && Match(o, d, "orderType") && Match(o, d, "payStatus"));
                        return Answer("0", "", list.Skip((page - 1) * size).Take(size).ToList());
                    }
                case "TELVOTIX.B2CWEB.ORDERINFO.QUERY":
                    {
                        var o = _orders.FirstOrDefault(x => S(x, "userId") == S(d, "userId") && S(x, "orderNo") == S(d, "orderNo") && Match(x, d, "storeId", "store"));
                        return o == null ? Answer("1", "订单不存在", null) : Answer("0", "", o);
                    }
                case "TELVOTIX.B2C.DUTYFREE.UNDELIVEREDLIST.QUERY":
                    return Answer("0", "", _flights.Where(f => S(f, "idNo") == S(d, "idNo") && Match(f, d, "passengerName")).ToList());
                case "TELVOTIX.B2C.DUTYFREE.UNDELIVERED.UPDATE":
                    {
                        var f = _flights.FirstOrDefault(x => S(x, "idNo") == S(d, "idNo") && S(x, "flightNo") == S(d, "flightNo") && Match(x, d, "flightDate"));
                        if (f == null) return Answer("1", "未找到待提货的航班", null);
                        if (S(d, "newFlightNo") == "" || S(d, "newFlightDate") == "") return Answer("2", "新航班号和日期不可为空", null);
                        f["flightNo"] = S(d, "newFlightNo");
                        f["flightDate"] = S(d, "newFlightDate");
                        _history.Add(new JObject { ["idNo"] = S(f, "idNo"), ["orderNo"] = S(f, "orderNo"), ["pickupNo"] = S(f, "pickupNo"), ["newFlightNo"] = S(f, "flightNo"),
                            ["newFlightDate"] = S(f, "flightDate"), ["newLeaveType"] = S(f, "leaveType"), ["newLeaveTypeName"] = S(f, "leaveTypeName") });
                        return Answer("0", "", new { flightNo = S(f, "flightNo"), flightDate = S(f, "flightDate") });
                    }
                case "TELVOTIX.B2C.DUTYFREE.UNDELIVEREDHISTORY.QUERY":
                    return Answer("0", "", _history.Where(h => S(h, "idNo") == S(d, "idNo") && Match(h, d, "newFlightNo") && Match(h, d, "pickupNo")
                        && (S(d, "newLeaveDate") == "" || new string(S(h, "newFlightDate").Where(char.IsDigit).ToArray()).StartsWith(S(d, "newLeaveDate")))).ToList());
                default:
                    return Answer("3", "未知操作:" + op, null);
            }
        }
    }
}
