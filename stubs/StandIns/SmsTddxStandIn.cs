// Stands in for the TDDX ESB SMS SOAP service (operation esbRequest, one string argument in0 that
// holds a JSON document with the ESB header and Data {OperID, OperPass, DesMobile, Content, ...});
// answers esbRequestReturn with the same header, ReturnCode/ReturnMessage and Data {ReturnCode (the
// message id), ReturnStatus "03" accepted, "01" refused}. Used by NoteLib's TDDX.
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public class SmsTddxStandIn : StandInServer
    {
        /// <summary>OperID -> OperPass; while empty, any operator is taken.</summary>
        public readonly Dictionary<string, string> Accounts = new Dictionary<string, string>();
        /// <summary>One entry per accepted send: id, ServiceCode, OperID, DesMobile, Content.</summary>
        public readonly List<Dictionary<string, string>> Received = new List<Dictionary<string, string>>();

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            contentType = "text/xml; charset=utf-8";
            var doc = new XmlDocument();
            doc.LoadXml(body);
            var req = JObject.Parse(doc.SelectSingleNode("//*[local-name()='in0']").InnerText);
            var data = (JObject)req["Data"];
            string operId = (string)data["OperID"], mobile = (string)data["DesMobile"], content = (string)data["Content"], pass;
            string returnCode = "000000", message = "交易成功", returnStatus = "03", id = "";
            if (Accounts.Count > 0 && (operId == null || !Accounts.TryGetValue(operId, out pass) || pass != (string)data["OperPass"]))
            { returnCode = "100001"; message = "操作员或密码错误"; returnStatus = "01"; }
            else if (string.IsNullOrEmpty(mobile) || string.IsNullOrEmpty(content))
            { returnCode = "100002"; message = "手机号码或短信内容为空"; returnStatus = "01"; }
            else
                lock (Received)
                {
                    id = (Received.Count + 1).ToString("D10");
                    Received.Add(new Dictionary<string, string> {
                        { "id", id }, { "ServiceCode", (string)req["ServiceCode"] }, { "OperID", operId }, { "DesMobile", mobile }, { "Content", content } });
                }
            string answer = JsonConvert.SerializeObject(new {
                ServiceCode = (string)req["ServiceCode"], ChannelId = (string)req["ChannelId"], ExternalReference = (string)req["ExternalReference"],
                RequestTime = (string)req["RequestTime"], RequestBranchCode = (string)req["RequestBranchCode"], TermType = (string)req["TermType"],
                TermNo = (string)req["TermNo"], ReturnCode = returnCode, ReturnMessage = message,
                Data = new { ReturnCode = id, ReturnStatus = returnStatus } });
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\"><soapenv:Body>"
                + "<ns1:esbRequestResponse xmlns:ns1=\"http://DefaultNamespace\"><esbRequestReturn>" + SecurityElement.Escape(answer)
                + "</esbRequestReturn></ns1:esbRequestResponse></soapenv:Body></soapenv:Envelope>";
        }
    }
}
