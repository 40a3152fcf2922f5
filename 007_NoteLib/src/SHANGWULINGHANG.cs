/*
 * Sends plain-content SMS as a form-encoded POST, with the account from NoteBase and the phone,
 * content, ExtendCode and MsgID from NoteSend. The status in the XML reply is the text of the last
 * child of its last top-level node, and "00" means success; Inquire and Sendsms only return false.
 */
using System.Collections.Generic;
using System.Xml;
using NoteLib;

namespace NoteLib
{
    public class SHANGWULINGHANG: INote
    {
        private NoteBase _noteBase;

        /// <summary>
        /// Percent-encodes a value for a form field, e.g. a&amp;b becomes a%26b; null becomes an
        /// empty field.
        /// </summary>
        private static string Enc(string value)
        {
            return System.Uri.EscapeDataString(value ?? string.Empty);
        }

        bool INote.Inquire(Querymessage querymessage, out Querymessageout querymessageout, out string rMsg)
        {

            querymessageout = new Querymessageout();
            rMsg = "没用到的方法";
            return false;
        }

        bool INote.Send(NoteSend noteSend, out NoteSendout noteSendout, out string rMsg)
        {
            Messagecontent messagecontent = new Messagecontent();
            noteSendout = new NoteSendout();
            rMsg = string.Empty;
            string url = noteSend.url;


            messagecontent.type = noteSend.type;
            messagecontent.content = noteSend.content;
            // Needs type "0"; a null content passes this test and is sent empty through Enc.
            if (messagecontent.type == "0" & messagecontent.content != "")
            {
                // Index order matters: 0 is content, 1 ExtendCode, 2 MsgID and 3 phone, read by
                // position below.
                List<string> pdata = new List<string>();
                pdata.Add(messagecontent.content);
                pdata.Add(noteSend.ExtendCode);
                pdata.Add(noteSend.MsgID);
                pdata.Add(noteSend.phone);
                
                
                // Values are URL encoded before being joined into the form fields.
                string paramstr = "epid=" + Enc(_noteBase.epid) + "&User_Name=" + Enc(_noteBase.User_Name) + "&password=" + Enc(_noteBase.password) + "&phone=" + Enc(pdata[3]) + "&content=" + Enc(pdata[0]) + "&ExtendCode=" + Enc(pdata[1]) + "&MsgID=" + Enc(pdata[2]);
                string postdata = NoteBaseUtil.HttpPost(url, paramstr, "xml");
                XmlDocument doc = new System.Xml.XmlDocument();
                doc.LoadXml(postdata);
                // For a root element whose last child holds 00, Code becomes 00.
                System.Xml.XmlNode node = doc.LastChild.LastChild;
                string code = node.InnerText;
                noteSendout.Code = code;
                // rMsg stays empty on both outcomes; the caller gets the status only through
                // noteSendout.Code.
                if (noteSendout.Code == "00")
                {
                    return true;
                }
                else
                {
                    return false;
                }
              
            }
            else
            {
                rMsg = "短信内容为空,type不为0";
                return false;
            }
        }

        bool INote.Sendsms(NoteSend note, out NoteSendout sendout, out string rMsg)
        {
            sendout = new NoteSendout();
            rMsg = "没用到的方法";
            return false;
        }

        void INote.SetNoteBase(NoteBase noteBase)
        {
            _noteBase = noteBase;
        }
    }
}
