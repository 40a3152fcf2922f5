/*
 * Sends a template SMS. The template value is wrapped into a JSON object, and a digest over
 * ecName, User_Name, password, TemplateCode, phone, that object, sign and OutId becomes mAC. The
 * JSON body is Base64-encoded before posting. An rspcod of "success" means success, and msgGroup
 * is returned in rMsg on every path; Inquire and Sendsms only return false.
 */
using YUNMASOUT = NoteLib.NoteSendout;
using Newtonsoft.Json;

namespace NoteLib
{
    public class YUNMAS : INote
    {
        private NoteBase _notebase;
        bool INote.Inquire(Querymessage querymessage, out Querymessageout querymessageout, out string rMsg)
        {
            querymessageout = new Querymessageout();
            rMsg = "没有用到的方法";
            return false;
        }

        bool INote.Send(NoteSend noteSend, out NoteSendout noteSendout, out string rMsg)
        {

            noteSendout = new NoteSendout();
            rMsg = string.Empty;
            string url = noteSend.url;

                // Rewrites the caller's field in place, e.g. 1234 becomes {"code":"1234"}; a
                // second Send with the same object wraps it again.
                noteSend.TemplateParam = "{\"code\":\"" + noteSend.TemplateParam + "\"}";
            
            
            // The digest depends on this exact order of values.
            string str = _notebase.ecName + _notebase.User_Name + _notebase.password + _notebase.TemplateCode + noteSend.phone + noteSend.TemplateParam + noteSend.sign + noteSend.OutId;
            string md5Str = NoteBaseUtil.MD5Encrypt(str);
            string params1 = noteSend.TemplateParam;

            // params is inserted without quotes, so the body carries the wrapped value as a nested
            // object.
            string paramstr = "{\"addSerial\":\"" + noteSend.OutId + "\",\"apId\":\"" + _notebase.User_Name + "\",\"ecName\":\"" + _notebase.ecName + "\","
              + "\"mAC\":\"" + md5Str + "\",\"mobiles\":\"" + noteSend.phone + "\","
              + "\"params\":" + params1 + ",\"secretKey\":\"" + _notebase.password + "\",\"sign\":\"" + noteSend.sign + "\",\"templateId\":\"" + _notebase.TemplateCode + "\"}";
            string postdata = NoteBaseUtil.ToBase64String(paramstr);
            string result = NoteBaseUtil.HttpPost(url, postdata, "json");

            // There is no try/catch here, so a null reply or a parse failure throws to the caller.
            YUNMASOUT YUNMASOUT = JsonConvert.DeserializeObject<YUNMASOUT>(result);
            if (YUNMASOUT.rspcod == "success")
            {
                noteSendout.Code = "00";
                if (noteSendout.Code == "00")
                {
                    noteSendout.success = YUNMASOUT.success;
                    rMsg = YUNMASOUT.msgGroup;
                    return true;
                }
                else
                {
                    rMsg = YUNMASOUT.msgGroup;
                    return false;
                }
              
            }
            else
            {
                rMsg = YUNMASOUT.msgGroup;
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
