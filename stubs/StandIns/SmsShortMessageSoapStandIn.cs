// Stands in for the SMS SOAP service WS_ShortMessage (http://sms.gateway.example:8200/WebServices/
// WS_ShortMessage.asmx, SOAP 1.1 document/literal): the operation NoteLib's DSPHYYYC calls,
// SendShortMessage4HYYYC_CY (devCode, mobile(s), text), answering "true" or the reason of a refusal.
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security;
using System.Text.RegularExpressions;
using System.Xml;

namespace StandIns
{
    public class SmsShortMessageSoapStandIn : StandInServer
    {
        private const string Ns = "http://sms.gateway.example:8200/WebServices";
        /// <summary>Accepted devCodes; while empty, any devCode is taken.</summary>
        public readonly HashSet<string> DevCodes = new HashSet<string>();
        /// <summary>One entry per number sent to: id, op, devCode, mobile, text.</summary>
        public readonly List<Dictionary<string, string>> Received = new List<Dictionary<string, string>>();

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            contentType = "text/xml; charset=utf-8";
            var doc = new XmlDocument();
            doc.LoadXml(body);
            var nsm = new XmlNamespaceManager(doc.NameTable);
            nsm.AddNamespace("soap", "http://schemas.xmlsoap.org/soap/envelope/");
            var op = (XmlElement)doc.SelectSingleNode("/soap:Envelope/soap:Body/*", nsm);
            var args = op.ChildNodes.OfType<XmlElement>().Select(e => e.InnerText).ToArray();
            string result = null;
            lock (Received)
            {
                string[] mobiles = (args.Length > 1 ? args[1] : "").Split(',');
                if (DevCodes.Count > 0 && !DevCodes.Contains(args[0])) result = "devCode error";
                else if (mobiles.Any(p => !Regex.IsMatch(p, @"^1\d{10}$"))) result = "mobile error";
                else if (args.Length < 3 || args[2] == "") result = "message empty";
                if (result == null)
                    foreach (var mobile in mobiles)
                        Received.Add(new Dictionary<string, string> {
                            { "id", (Received.Count + 1).ToString() }, { "op", op.LocalName }, { "devCode", args[0] }, { "mobile", mobile }, { "text", args[2] } });
            }
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" "
                + "xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body>"
                + "<" + op.LocalName + "Response xmlns=\"" + Ns + "\"><" + op.LocalName + "Result>" + SecurityElement.Escape(result ?? "true")
                + "</" + op.LocalName + "Result></" + op.LocalName + "Response></soap:Body></soap:Envelope>";
        }
    }
}
