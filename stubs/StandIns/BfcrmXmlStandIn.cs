// Stand-in for the BFCRM XML server at Web.config bfcrm_url that WeChatSDProc.VipCalcRSaleBillCent
// posts a scanned sales slip to (request "0110", the one the program sends): the body is
// "BFCRMXML" + "0110" + the XML length in 8 digits + <bfcrm_req app="0110"> with member_id and
// <bill id=..><article_list><article><amount>..; the answer is a 16-character header
// ("BFCRMXML" + length in 8 digits) and <bfcrm_resp success="Y|N"> with server_bill_id, cent_gain
// and total_cent_valid, or message. Points: one per MoneyPerCent yuan of the slip's articles, kept per
// member; a bill already scored is refused.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Text.RegularExpressions;
using System.Xml;

namespace StandIns
{
    public class BfcrmXmlStandIn : StandInServer
    {
        public double MoneyPerCent = 1;

        private readonly Dictionary<string, double> _cents = new Dictionary<string, double>();
        private readonly HashSet<string> _bills = new HashSet<string>();
        private int _seq;

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            contentType = "text/xml; charset=utf-8";
            string xml;
            lock (_bills)
                xml = Answer(body);
            return "BFCRMXML" + xml.Length.ToString("d8") + xml;
        }

        private string Answer(string body)
        {
            if (body.Length < 20 || !body.StartsWith("BFCRMXML")) return Fail("请求格式错误");
            if (body.Substring(8, 4) != "0110") return Fail("不支持的请求:" + body.Substring(8, 4));
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(Regex.Replace(body.Substring(20), @"^<\?xml[^>]*\?>", ""));
            var root = doc.DocumentElement;
            string member = root.SelectSingleNode("member_id")?.InnerText ?? "", bill = root.SelectSingleNode("bill")?.Attributes["id"]?.Value ?? "";
            if (member == "" || member == "0") return Fail("会员不存在");
            if (bill == "" || !_bills.Add((root.SelectSingleNode("store_code")?.InnerText ?? "") + "/" + bill)) return Fail("该小票已积分");
            double amount = root.SelectNodes("bill/article_list/article/amount").Cast<XmlNode>().Sum(n => double.Parse(n.InnerText));
            double gain = Math.Floor(amount / MoneyPerCent);
            _cents[member] = (_cents.TryGetValue(member, out var c) ? c : 0) + gain;
            return "<bfcrm_resp success=\"Y\"><server_bill_id>" + ++_seq + "</server_bill_id><cent_gain>" + gain.ToString("f2")
                + "</cent_gain><total_cent_valid>" + _cents[member].ToString("f2") + "</total_cent_valid></bfcrm_resp>";
        }

        private static string Fail(string msg) => "<bfcrm_resp success=\"N\"><message>" + SecurityElement.Escape(msg) + "</message></bfcrm_resp>";
    }
}
