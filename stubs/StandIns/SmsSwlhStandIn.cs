// Stands in for the 商务领航 SMS HTTP gateway: form POST epid, User_Name, password, phone, content,
// ExtendCode, MsgID; answers XML whose last element is the status code: 00 accepted, 01 account
// refused, 02 phone missing, 03 content missing. Used by NoteLib's SHANGWULINGHANG.
using System.Collections.Generic;
using System.Net;
using System.Security;
using System.Web;

namespace StandIns
{
    public class SmsSwlhStandIn : StandInServer
    {
        /// <summary>epid + "/" + User_Name -> password; while empty, any account is taken.</summary>
        public readonly Dictionary<string, string> Accounts = new Dictionary<string, string>();
        /// <summary>One entry per number sent to: id, epid, User_Name, phone, content, ExtendCode, MsgID.</summary>
        public readonly List<Dictionary<string, string>> Received = new List<Dictionary<string, string>>();

        protected override string Handle(HttpListenerRequest request, string body, ref string contentType, ref int status)
        {
            contentType = "text/xml; charset=utf-8";
            var f = HttpUtility.ParseQueryString(body);
            string pass, code = "00", id = "";
            if (Accounts.Count > 0 && (!Accounts.TryGetValue(f["epid"] + "/" + f["User_Name"], out pass) || pass != f["password"])) code = "01";
            else if (string.IsNullOrEmpty(f["phone"])) code = "02";
            else if (string.IsNullOrEmpty(f["content"])) code = "03";
            else
                lock (Received)
                {
                    id = (Received.Count + 1).ToString();
                    foreach (var phone in f["phone"].Split(','))
                        Received.Add(new Dictionary<string, string> {
                            { "id", id }, { "epid", f["epid"] }, { "User_Name", f["User_Name"] }, { "phone", phone },
                            { "content", f["content"] }, { "ExtendCode", f["ExtendCode"] }, { "MsgID", f["MsgID"] } });
                }
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><Response><MsgID>" + SecurityElement.Escape(id) + "</MsgID><Code>" + code + "</Code></Response>";
        }
    }
}
