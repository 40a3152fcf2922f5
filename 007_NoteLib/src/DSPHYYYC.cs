/*
 * Sends a text message through a web service client after checking, in a fixed order, the service
 * URL, the shared secret from the stored NoteBase, the phone, a type of "0" and non-empty content.
 * The first failed check returns false with its own message. SetNoteBase must run before Send,
 * because the secret is read from that stored object.
 */
using System;

namespace NoteLib
{
    /// <summary>
    /// 新特药子公司  接口实例
    /// </summary>
    public class DSPHYYYC : INote
    {

        /// <summary>
        /// Set only through SetNoteBase; Send reads appSecret from it, so a null here throws inside
        /// the try and comes back as the exception message.
        /// </summary>
        private NoteBase _notebase;
     
        /// <summary>
        /// The reply must equal this exactly and is case-sensitive, so "True" or "true " counts as
        /// a failure.
        /// </summary>
        String Ret_Success_Code = "true";
        bool INote.Send(NoteSend noteSend, out NoteSendout noteSendout, out string rMsg)
        {
            bool bln = false;
          
            // Both outputs are assigned before the try so every return path has them set;
            // noteSendout stays a new, empty object.
            noteSendout = new NoteSendout();
            rMsg = string.Empty;

            try
            {
                //1.判断传输参数的完整性
                String url = noteSend.url;
                String appSecret = _notebase.appSecret;//调用密钥
                String phone = noteSend.phone;
                String content = noteSend.content;
                if (string.IsNullOrEmpty(url))
                {
                    rMsg = "短信接口地址缺失";
                    return bln;
                }
                else if (string.IsNullOrEmpty(appSecret))
                {
                    rMsg = "双方约定的调用密钥缺失";
                    return bln;
                }
                else if (string.IsNullOrEmpty(phone))
                {
                    rMsg = "接受短信的手机号码缺失！";
                    return bln;
                }
                else if (!noteSend.type.Equals("0"))
                {
                    rMsg = "短信内容参数type,应为0.";
                    return bln; 
                }
                else if (string.IsNullOrEmpty(noteSend.content))
                {
                    rMsg = "短信参数不为空";
                    return bln;
                }

                //2.接口实例  --》调用WEBServ的WebSer实现
                WS_ShortMessage sm = new WS_ShortMessage();
                // The endpoint comes from each request rather than from the stored NoteBase.
                sm.Url = url ;
              
                String xmlResult = sm.SendShortMessage4HYYYC_CY(appSecret, phone, content);
               

                //3.结果解析
                if (Ret_Success_Code.Equals(xmlResult))
                {
                    bln = true;
                }
                else {
                    bln = false;
                    // The raw reply is appended so the caller sees what the service actually
                    // returned.
                    rMsg = "短信发送失败，返回内容:" + xmlResult;
                }
               

            }
            catch (Exception ex)
            {
                // Any exception, including one from the web service call, turns into a false
                // result with the exception text.
                rMsg = "发送程序异常：" + ex.Message;
                bln = false;
            }

            return bln;
        }

        bool INote.Inquire(Querymessage querymessage, out Querymessageout querymessageout, out string rMsg)
        {
            throw new NotImplementedException();
        }

        bool INote.Sendsms(NoteSend note, out NoteSendout sendout, out string rMsg)
        {
            throw new NotImplementedException();
        }

        void INote.SetNoteBase(NoteBase noteBase)
        {
            _notebase = noteBase;
        }

    }
}
