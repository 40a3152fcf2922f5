/*
 * Sends a template SMS signed with a digest. The template value is wrapped into a JSON object, and
 * the digest covers cpcode, that object, phone, OutId, TemplateCode and appKey. The same fields go
 * both into a lower-cased query string and into a JSON body. The reply is read into NoteSendout,
 * where resultcode "0" means success; Inquire and Sendsms only return false.
 */
using System;
using Newtonsoft.Json;
using SZHXOUT = NoteLib.NoteSendout;

namespace NoteLib
{
    public class ROHEYUNXIN : INote
    {
        private NoteBase _notebase;
        bool INote.Send(NoteSend noteSend, out NoteSendout noteSendout, out string rMsg)
        {
            noteSendout = new NoteSendout();
            rMsg = string.Empty;
            string Account_Code = noteSend.cpcode;//企业ID
            string Account_PWD = _notebase.appKey;//AppKey

            string url = noteSend.url;
            // Rewrites the caller's field in place, e.g. 1234 becomes {"code":" 1234"}, with a
            // space after the opening quote.
            noteSend.TemplateParam = "{\"code\":\" " + noteSend.TemplateParam + "\"}";
            // The digest depends on this exact order of values.
            string str = noteSend.cpcode + noteSend.TemplateParam + noteSend.phone + noteSend.OutId +_notebase.TemplateCode+ Account_PWD;
            string md5Str = NoteBaseUtil.MD5Encrypt(str);
            // The whole URL is lower-cased, digest and values included; the JSON body below keeps
            // the original case.
            string posturl = (url + "?cpcode=" + noteSend.cpcode + "&msg=" + noteSend.TemplateParam + "&mobiles=" + noteSend.phone + "&excode=" + noteSend.OutId + "&templetid=" + _notebase.TemplateCode  + "&sign=" + md5Str).ToLower();
            string paramstr = "{\"cpcode\":\"" + noteSend.cpcode + "\",\"msg\":\"" + noteSend.TemplateParam + "\","
                  + "\"mobiles\":\"" + noteSend.phone + "\",\"excode\":\"" + noteSend.OutId + "\","
                  + "\"templetid\":\"" + _notebase.TemplateCode + "\",\"sign\":\"" + md5Str + "\"}";
            string postdata = NoteBaseUtil.HttpPost(posturl, paramstr, "json");

            // Send has no try/catch, so an HTTP or JSON failure, or a null reply, throws to the
            // caller.
            SZHXOUT result = JsonConvert.DeserializeObject<SZHXOUT>(postdata);
            if (result.resultcode == "0")
            {
                noteSendout.Code = "00";
                if (noteSendout.Code == "00")
                {
                    noteSendout.taskid = result.taskid;
                    rMsg = result.resultmsg;
                    return true;
                }
                else
                {
                    rMsg = result.resultmsg;
                    return false;
                }

            }
            else
            {
                rMsg = result.resultmsg;
                return false;
            }
        }

        void INote.SetNoteBase(NoteBase noteBase)
        {
            _notebase = noteBase;
        }

        bool INote.Inquire(Querymessage querymessage, out Querymessageout querymessageout, out string rMsg)
        {
            querymessageout = new Querymessageout();
            rMsg = "没有用到的方法";
            return false;
        }

        bool INote.Sendsms(NoteSend note, out NoteSendout sendout, out string rMsg)
        {
            sendout = new NoteSendout();
            rMsg = "没有用到的方法";
            return false;
        }
    }
}
