// Stands in for the SMS SOAP service ServiceSmsSoap (SOAP 1.1, namespace http://tempuri.org/) that
// BravaLia's CRMAppServerProc.ServiceReference1.ServiceSmsSoapClient calls (endpoint address from the
// client's config, contract "ServiceReference1.ServiceSmsSoap"): the one operation the program calls,
// SendSMS_CY (_sendTime, _mobiles, _smsContent, _loginName, _loginCode). Each number sent to costs
// EachFee from Balance; messages are kept in Sent.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Text.RegularExpressions;
using System.Xml;

namespace StandIns
{
    public class SmsSoapStandIn : StandInServer
    {
        public const string SendOk = "短信发送成功";
        public double Balance = 100, EachFee = 0.1;
        /// <summary>One entry per number sent to: id, op, account, mobile, text, sendTime.</summary>
        public readonly List<Dictionary<string, string>> Sent = new List<Dictionary<string, string>>();

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            contentType = "text/xml; charset=utf-8";
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(body);
            var op = doc.DocumentElement.ChildNodes.OfType<XmlElement>().First(e => e.LocalName == "Body").ChildNodes.OfType<XmlElement>().First();
            var a = op.ChildNodes.OfType<XmlElement>().ToDictionary(e => e.LocalName, e => e.InnerText);
            string result;
            lock (Sent)
                result = Answer(op.LocalName, a);
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>"
                + "<" + op.LocalName + "Response xmlns=\"http://tempuri.org/\"><" + op.LocalName + "Result>" + SecurityElement.Escape(result)
                + "</" + op.LocalName + "Result></" + op.LocalName + "Response></soap:Body></soap:Envelope>";
        }

        private string Answer(string op, Dictionary<string, string> a)
        {
            if (op != "SendSMS_CY") return "未知操作:" + op;
            string[] mobiles = Get(a, "_mobiles").Split(',');
            if (mobiles.Any(m => !Regex.IsMatch(m, @"^1\d{10}$"))) return "手机号码错误";
            if (Get(a, "_smsContent") == "") return "短信内容为空";
            if (Balance < EachFee * mobiles.Length) return "余额不足";
            foreach (var m in mobiles)
            {
                Balance -= EachFee;
                Sent.Add(new Dictionary<string, string> { { "id", (Sent.Count + 1).ToString() }, { "op", op }, { "account", Get(a, "_loginName") }, { "mobile", m },
                    { "text", Get(a, "_smsContent") }, { "sendTime", Get(a, "_sendTime") } });
            }
            return SendOk;
        }

        private static string Get(Dictionary<string, string> a, string name)
        {
            string v;
            return a.TryGetValue(name, out v) ? v : "";
        }
    }
}
