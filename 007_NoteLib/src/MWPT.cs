/*
 * Sends plain-text SMS to an HTTP gateway that takes and returns JSON. MWPTSend_Param is the
 * serialized request body and MWPTSend_Result is the parsed reply. Send checks the url, account,
 * secret, phone, type and content in that order and returns false with a message at the first gap.
 * It then signs the request with a digest that includes a timestamp. A result of 0 means success;
 * Inquire and Sendsms only return false with a fixed message.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using System.Web;

namespace NoteLib
{
    /// <summary>
    /// 短信发送的参数实体 
    /// </summary>
    public class MWPTSend_Param
    {
        public string userid;
        public string pwd;
        public string mobile;
        public string content;
        /// <summary>
        /// Must be the same MMddHHmmss text that went into the pwd digest.
        /// </summary>
        public string timestamp;
        /// <summary>
        /// Send does not set svrtype, exno, custid or exdata, so Json.NET writes them as null.
        /// </summary>
        public string svrtype;
        public string exno;
        public string custid;

        public string exdata;
    }

    /// <summary>
    /// 短信发送的结果实体 
    /// </summary>
    public class MWPTSend_Result
    {
        /// <summary>
        /// Compared with Ret_Success_Code; 0 is success, and any other value is reported in rMsg.
        /// </summary>
        public int result;
        public long msgid;
        public string custid;
    }
    public class MWPTSEND : INote
    {

        //全局变量，为得到短信发送成功之后的状态码，默认为0表示发送成功

        private NoteBase _notebase;
        private int Ret_Success_Code = 0;
        bool INote.Send(NoteSend noteSend, out NoteSendout noteSendout, out string rMsg)
        {
            bool IsSendMsm = false;
            noteSendout = new NoteSendout();
            rMsg = string.Empty;
            try
            {
                string Send_URL = noteSend.url;
                string Account_Code = _notebase.appKey;
                string Account_PWD = _notebase.appSecret;

                string to_mobile = noteSend.phone;
                string content = noteSend.content;


                if (string.IsNullOrEmpty(Send_URL))
                {
                    rMsg = "短信接口地址缺失";
                    return IsSendMsm;
                }
                if (string.IsNullOrEmpty(Account_Code))
                {
                    rMsg = "双方约定的用户账号缺失";
                    return IsSendMsm;
                }
                if (string.IsNullOrEmpty(Account_PWD))
                {
                    rMsg = "双方约定的调用密钥缺失";
                    return IsSendMsm;
                }
                if (string.IsNullOrEmpty(to_mobile))
                {
                    rMsg = "接受短信的手机号码缺失！";
                    return IsSendMsm;
                }
                // A null type throws here; the outer catch turns it into the exception message and
                // false.
                if (!noteSend.type.Equals("0"))
                {
                    rMsg = "短信内容参数type,应为0.";
                    return IsSendMsm;
                }
                if (string.IsNullOrEmpty(content))
                {
                    rMsg = "短信参数不为空";
                    return IsSendMsm;
                }




                string timestamp = System.DateTime.Now.ToString("MMddHHmmss");
                // The digest input is the account, the fixed 00000000 text, the secret and the
                // timestamp joined, and the result is lower-cased after hashing; e.g. account u1
                // and secret s at 14:07:09 local time on 5 March give u100000000s0305140709 before
                // hashing.
                string pwd = NoteBaseUtil.MD5Encrypt(Account_Code + "00000000" + Account_PWD + timestamp).ToLower();//加密
                MWPTSend_Param param = new MWPTSend_Param()
                {
                    userid = Account_Code,
                    pwd = pwd,
                    mobile = to_mobile,
                    content = HttpUtility.UrlEncode(Encoding.GetEncoding("GBK").GetBytes(content)),
                    timestamp = timestamp,

                };
                string postdata = JsonConvert.SerializeObject(param);
                string postResult = NoteBaseUtil.HttpPost(Send_URL, postdata, "json");
                // An empty or null reply is reported as a failure before any parsing.
                if (string.IsNullOrEmpty(postResult))
                {
                    rMsg = "短信发送失败，无响应内容";
                    return false;
                }

                MWPTSend_Result result = JsonConvert.DeserializeObject<MWPTSend_Result>(postResult);
                // Code, RequestId and taskid are filled from the reply before the success test, so
                // they are present on failure too.
                noteSendout.Code = result.result.ToString();
                noteSendout.RequestId = result.custid;
                noteSendout.taskid = result.msgid.ToString();

                if (result.result == Ret_Success_Code)
                {
                    return true;

                }
                else
                {
                    rMsg = "短信发送失败，状态码：" + result.result.ToString();
                    return false;
                }

            }
            catch (Exception ex)
            {
                rMsg = "发送程序异常：" + ex.Message;
                IsSendMsm = false;
            }
            return IsSendMsm;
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

        void INote.SetNoteBase(NoteBase noteBase)
        {
            _notebase = noteBase;
        }
    }
}
