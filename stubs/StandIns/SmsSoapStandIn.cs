// Stands in for the SMS SOAP service ServiceSmsSoap (SOAP 1.1, namespace http://tempuri.org/) that
// BravaLia's CRMAppServerProc.ServiceReference1.ServiceSmsSoapClient calls (endpoint address from the
// client's config, contract "ServiceReference1.ServiceSmsSoap"): registration of a software serial
// (RegistEx, LogOut, SerialPwdUpd, RegistDetailInfo), sending (SendSMS, SendSMS_CY, SendSMS_V1,
// SendSMSByKey, SendSMSByKey_V1), fee and balance (GetEachFee, getBalanceGet, ChargeUp with a card
// put in Cards). Each number sent to costs EachFee from Balance; messages are kept in Sent.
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
        /// <summary>SendSMS_CY accounts (login name → code); while empty, any login is taken.</summary>
        public readonly Dictionary<string, string> Logins = new Dictionary<string, string>();
        /// <summary>Recharge cards (card no → [password, amount]); a card is used up by ChargeUp.</summary>
        public readonly Dictionary<string, KeyValuePair<string, double>> Cards = new Dictionary<string, KeyValuePair<string, double>>();
        /// <summary>Registered serials: serial → key, password (RegistEx).</summary>
        public readonly Dictionary<string, string[]> Serials = new Dictionary<string, string[]>();
        /// <summary>Company details sent by RegistDetailInfo.</summary>
        public readonly List<Dictionary<string, string>> Details = new List<Dictionary<string, string>>();
        /// <summary>One entry per number sent to: id, op, account, mobile, text, sendTime, ActionCode, IP.</summary>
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
            string serial = Get(a, "_softwareSerialNo", "softwareSerialNo"), key = Get(a, "_key", "key");
            string[] reg;
            bool registered = Serials.TryGetValue(serial, out reg) && reg[0] == key;
            switch (op)
            {
                case "RegistEx":
                    if (serial == "" || key == "") return "序列号或密钥为空";
                    Serials[serial] = new[] { key, Get(a, "_serialpass") };
                    return "注册成功";
                case "LogOut":
                    if (!registered) return "序列号未注册";
                    Serials.Remove(serial);
                    return "注销成功";
                case "SerialPwdUpd":
                    if (!registered) return "序列号未注册";
                    if (reg[1] != Get(a, "serialPwd")) return "序列号密码错误";
                    reg[1] = Get(a, "serialPwdNew");
                    return "修改成功";
                case "RegistDetailInfo":
                    Details.Add(a);
                    return "提交成功";
                case "GetEachFee":
                    return XmlConvert.ToString(EachFee);
                case "getBalanceGet":
                    return XmlConvert.ToString(Balance);
                case "ChargeUp":
                    KeyValuePair<string, double> card;
                    if (!registered) return "序列号未注册";
                    if (!Cards.TryGetValue(Get(a, "cardNo"), out card) || card.Key != Get(a, "cardPass")) return "充值卡号或密码错误";
                    Cards.Remove(Get(a, "cardNo"));
                    Balance += card.Value;
                    return "充值成功";
                case "SendSMS_CY":
                    string code;
                    if (Logins.Count > 0 && !(Logins.TryGetValue(Get(a, "_loginName"), out code) && code == Get(a, "_loginCode"))) return "账号或密码错误";
                    return Send(op, Get(a, "_loginName"), a);
                case "SendSMSByKey":
                case "SendSMSByKey_V1":
                    if (!registered) return "序列号未注册";
                    return Send(op, serial, a);
                case "SendSMS":
                case "SendSMS_V1":
                    return Send(op, "", a);
            }
            return "未知操作:" + op;
        }

        private string Send(string op, string account, Dictionary<string, string> a)
        {
            string[] mobiles = Get(a, "_mobiles").Split(',');
            if (mobiles.Any(m => !Regex.IsMatch(m, @"^1\d{10}$"))) return "手机号码错误";
            if (Get(a, "_smsContent") == "") return "短信内容为空";
            if (Balance < EachFee * mobiles.Length) return "余额不足";
            foreach (var m in mobiles)
            {
                Balance -= EachFee;
                Sent.Add(new Dictionary<string, string> { { "id", (Sent.Count + 1).ToString() }, { "op", op }, { "account", account }, { "mobile", m },
                    { "text", Get(a, "_smsContent") }, { "sendTime", Get(a, "_sendTime") }, { "ActionCode", Get(a, "ActionCode") }, { "IP", Get(a, "IP") } });
            }
            return SendOk;
        }

        private static string Get(Dictionary<string, string> a, params string[] names)
        {
            string v;
            foreach (var n in names)
                if (a.TryGetValue(n, out v)) return v;
            return "";
        }
    }
}
