/*
 * Sends an SMS through a SOAP service whose one string argument is a hand-built JSON request. An
 * inner Data object is built from NoteSend's OperID, OperPass, SendTime, ValidTime, AppendID,
 * DesMobile and content, then wrapped by header fields from NoteBase. The XML reply holds JSON
 * text in its last node, which is parsed into NoteSendout. A data.ReturnStatus of "03" counts as
 * success and copies the header fields. Inquire returns true with an empty result, and Sendsms
 * returns false.
 */
using System.Linq;
using System.Text;
using System.Xml;
using Newtonsoft.Json;
using TDDXOUT = NoteLib.NoteSendout;

namespace NoteLib
{
    public class TDDX : INote
    {
        private NoteBase _notebase;
        bool INote.Inquire(Querymessage querymessage, out Querymessageout querymessageout, out string rMsg)
        {
            querymessageout = new Querymessageout();
            rMsg = "没有用到的方法";
            return true;
        }

        bool INote.Send(NoteSend noteSend, out NoteSendout noteSendout, out string rMsg)
        {
            noteSendout = new NoteSendout();
            rMsg = string.Empty;
            string url = noteSend.url;
            // SendTime and ValidTime are objects written through their ToString text; a null gives
            // an empty string between the quotes.
            string Data = "{\"OperID\":\"" + noteSend.OperID + "\",\"OperPass\":\"" + noteSend.OperPass + "\","
                + "\"SendTime\":\"" + noteSend.SendTime + "\",\"ValidTime\":\"" + noteSend.ValidTime + "\",\"AppendID\":\"" + noteSend.AppendID + "\","
                + "\"DesMobile\":\"" + noteSend.DesMobile + "\","
                + "\"Content\":\"" + noteSend.content + "\"}";

            // Data is spliced in as a nested object, not as a quoted string.
            string paramstr = "{\"ServiceCode\":\"" + _notebase.ServiceCode + "\",\"ChannelId\":\"" + _notebase.ChannelId + "\",\"ExternalReference\":\"" + _notebase.ExternalReference + "\","
              + "\"OriginalChannelId\":\"" + _notebase.OriginalChannelId + "\",\"OriginalReference\":\"" + _notebase.OriginalReference + "\","
              + "\"RequestTime\":\"" + _notebase.RequestTime + "\",\"RequestBranchCode\":\"" + _notebase.RequestBranchCode + "\","
              + "\"TermType\":\"" + _notebase.TermType + "\",\"TermNo\":\"" + _notebase.TermNo + "\",\"Data\":" + Data + "}";

            StringBuilder sb = new StringBuilder();
            sb.Append(" <soapenv:Envelope  xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" ");
            sb.Append(" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:def=\"http://DefaultNamespace\" >");
            sb.Append(" <soapenv:Header/>");
            sb.Append(" <soapenv:Body>");
            sb.Append(" <def:esbRequest soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">");
            sb.Append(" <in0 xsi:type=\"soapenc: string\" xmlns:soapenc=\"http://schemas.xmlsoap.org/soap/encoding/\">");
            // The JSON goes in as the text of the in0 element, exactly as built.
            sb.Append(paramstr);
            sb.Append("  </in0>");
            sb.Append(" </def:esbRequest>");
            sb.Append(" </soapenv:Body>");
            sb.Append(" </soapenv:Envelope>");
            string post = sb.ToString();
            string postdata = NoteBaseUtil.HttpPost(url, post, "xml");
            XmlDocument doc = new System.Xml.XmlDocument();
            doc.LoadXml(postdata);
            // The last child of the last top-level node carries the JSON reply as its text.
            System.Xml.XmlNode node = doc.LastChild.LastChild;
            string innxml = node.InnerText;
            NoteSendout.Data data = new NoteSendout.Data();
            // Send has no try/catch, so a load or parse failure, or a reply without a data object,
            // throws to the caller.
            TDDXOUT result = Newtonsoft.Json.JsonConvert.DeserializeObject<TDDXOUT>(innxml);
            data.ReturnCode = result.data.ReturnCode;
            data.ReturnStatus = result.data.ReturnStatus;
            // Success is decided by ReturnStatus alone; ReturnCode and ReturnMessage are only
            // passed through.
            if (data.ReturnStatus == "03")
            {
                // The output's data gets only ReturnCode; its ReturnStatus stays null.
                noteSendout.data = new NoteSendout.Data();
                noteSendout.ChannelId = result.ChannelId;
                noteSendout.RequestBranchCode = result.RequestBranchCode;
                noteSendout.TermType = result.TermType;
                noteSendout.ReturnCode = result.ReturnCode;
                noteSendout.ExternalReference = result.ExternalReference;
                noteSendout.TermNo = result.TermNo;
                noteSendout.ServiceCode = result.ServiceCode;
                noteSendout.RequestTime = result.RequestTime;
                noteSendout.data.ReturnCode = result.data.ReturnCode;
                rMsg = result.ReturnMessage;
                return true;
            }
            else
            {
                // On failure only rMsg is set, and noteSendout keeps its empty defaults.
                rMsg = result.ReturnMessage;
                return false;
            }

        }

        bool INote.Sendsms(NoteSend note, out NoteSendout sendout, out string rMsg)
        {
            sendout = new NoteSendout();
            rMsg = "没有用到的方法";
            return false;
        }

        void INote.SetNoteBase(NoteBase noteBase)
        {
            _notebase = noteBase;
        }
    }
}
