// Stand-in for the DM gift mall at Web.config DM_URL that WeChatSDProc.SubmitExchangeGiftToDM posts a
// points-exchanged gift order to: the JSON body {order_sn, useraccount, order_status, consignee, province,
// city, district, alladdress, mobile, postscript, pay_status, goods_info, sign}, sign the upper-case MD5 of
// Token + "k=v&k=v..." over kehuid (the mall's customer id KehuId, Web.config DM_kehuid) and the fields
// but pay_status and sign, sorted by name (Web.config DM_token). It keeps each order once and answers
// {code, msg, order_sn}; GET /?order_sn=.. answers the order it keeps.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class DmMallStandIn : StandInServer
    {
        public string KehuId = "0", Token = "dmtoken";

        private readonly Dictionary<string, JObject> _orders = new Dictionary<string, JObject>();

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            lock (_orders)
            {
                if (request.HttpMethod == "GET")
                    return _orders.TryGetValue(request.QueryString["order_sn"] ?? "", out var kept) ? kept.ToString(Formatting.None) : Answer("1", "订单不存在", "");
                var o = JObject.Parse(body);
                var f = new SortedDictionary<string, string>(StringComparer.Ordinal) { { "kehuid", KehuId } };
                foreach (var k in new[] { "order_sn", "useraccount", "order_status", "consignee", "province", "city", "district", "alladdress", "mobile", "postscript", "goods_info" })
                    f[k] = (string)o[k] ?? "";
                string sign = SmsMasStandIn.Md5(Token + string.Join("&", f.Select(p => p.Key + "=" + p.Value))).ToUpper();
                string sn = f["order_sn"];
                if ((string)o["sign"] != sign) return Answer("1", "签名错误", sn);
                if (sn == "" || _orders.ContainsKey(sn)) return Answer("2", "订单号为空或已存在", sn);
                _orders[sn] = o;
                return Answer("0", "下单成功", sn);
            }
        }

        private static string Answer(string code, string msg, string sn) => JsonConvert.SerializeObject(new { code, msg, order_sn = sn });
    }
}
