// Stand-in for the duty-free POS service at Web.config posUrl that WeChatZMProc.WeChatGetVipEd calls:
// POST <posUrl>/bindidentity with {sys_key, version, format, timestamp, requestId, Params_json, sign},
// Params_json the JSON text {storeCode, ddly, ddlx, idType, idNo, pickupName}, sign the lower-case MD5 of
// Secret + the six fields as key+value sorted by key + Secret (Web.config syskey/SecretKey). It answers
// {Code, Msg, Data:{taxedMoney, unUseTaxMoney}} for the identity: the duty-free amount it has sold to
// that identity and what is left of the yearly Allowance. A sale is put in with a plain
// POST /sale?idNo=..&money=.. (the amount in yuan).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class PosStandIn : StandInServer
    {
        public string SysKey = "wechat", Secret = "possecret";
        public double Allowance = 100000;

        private readonly Dictionary<string, double> _sold = new Dictionary<string, double>();

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            lock (_sold)
            {
                if (request.Url.AbsolutePath == "/sale")
                {
                    string id = request.QueryString["idNo"];
                    _sold[id] = Sold(id) + double.Parse(request.QueryString["money"]);
                    return Answer("0", "", null);
                }
                var p = JsonConvert.DeserializeObject<JObject>(body, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                string text = string.Concat(new[] { "sys_key", "version", "format", "timestamp", "requestId", "Params_json" }
                    .OrderBy(k => k, StringComparer.InvariantCulture).Select(k => k + (string)p[k]));
                string sign = SmsMasStandIn.Md5(Secret + text + Secret);
                if ((string)p["sys_key"] != SysKey || (string)p["sign"] != sign) return Answer("1", "签名错误", null);
                string idNo = (string)JObject.Parse((string)p["Params_json"])["idNo"];
                if (string.IsNullOrEmpty(idNo)) return Answer("2", "证件号不可为空", null);
                double taxed = Sold(idNo);
                return Answer("0", "", new { taxedMoney = taxed, unUseTaxMoney = Math.Max(0, Allowance - taxed) });
            }
        }

        private double Sold(string idNo) => _sold.TryGetValue(idNo, out var v) ? v : 0;

        private static string Answer(string code, string msg, object data) => JsonConvert.SerializeObject(new { Code = code, Msg = msg, Data = data });
    }
}
