/*
 * Sends a text message by posting a Base64-encoded JSON body and reading back a JSON reply.
 * SetNoteBase must run first, because Send reads ecName, User_Name and password from the stored
 * NoteBase. Send builds a MAC by MD5-hashing a fixed concatenation of account and message fields,
 * puts it in the JSON, and posts the encoded result. The reply is deserialized into NoteSendout,
 * and only an rspcod of "success" counts as sent. Inquire and Sendsms only return false with a
 * fixed message.
 */
namespace NoteLib
{
    /// <summary>
    /// 亿美移动4.0信息接口
    /// </summary>
    public class YMAS : INote
    {
        #region 全局定义
        /// <summary>
        /// Assigned only by SetNoteBase; Send dereferences it with no null check.
        /// </summary>
        NoteBase _notebase;
        #endregion 全局定义

        #region 接口实现


        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="querymessage"></param>
        /// <param name="querymessageout"></param>
        /// <param name="rMsg"></param>
        /// <returns></returns>
        bool INote.Inquire(Querymessage querymessage, out Querymessageout querymessageout, out string rMsg)
        {
            querymessageout = new Querymessageout();
            rMsg = "没有用到的方法";
            return false;
        }


        /// <summary>
        /// 发送短信
        /// </summary>
        bool INote.Send(NoteSend noteSend, out NoteSendout noteSendout, out string rMsg)
        {
            noteSendout = new NoteSendout();
            rMsg = string.Empty;
            string url = noteSend.url;
            // The values are joined in this exact order with no separators; changing the order or
            // the set of fields changes the MD5 value sent as mAC.
            string jsonstring = _notebase.ecName + _notebase.User_Name + _notebase.password + noteSend.phone + noteSend.content + noteSend.sign + noteSend.OutId;
            var base64 = NoteBaseUtil.MD5Encrypt(jsonstring);
            
            // The JSON is built by string concatenation, so each value is placed between quotes
            // exactly as given.
            string json = "{\"addSerial\":\"" + noteSend.OutId + "\",\"apId\":\"" + _notebase.User_Name + "\",\"content\":\"" + noteSend.content + "\",\"ecName\":\"" + _notebase.ecName + "\",\"mAC\":\"" + base64 + "\",\"mobiles\":\"" + noteSend.phone + "\",\"secretKey\":\"" + _notebase.password + "\",\"sign\":\"" + noteSend.sign + "\"}";
            var request = NoteBaseUtil.ToBase64String(json);
            
            // There is no try block, so exceptions from the post or from deserializing the reply
            // go straight to the caller.
            string Result = NoteBaseUtil.HttpPost(url, request, "json");
            
            var obj = Newtonsoft.Json.JsonConvert.DeserializeObject<NoteSendout>(Result);
            // The comparison with "success" is case-sensitive. msgGroup becomes rMsg in both
            // outcomes, but success is copied to noteSendout only on success.
            if (obj.rspcod == "success")
            {

                noteSendout.Code = "00";//返回成功标志，给调用方
                if (noteSendout.Code == "00")
                {
                    noteSendout.success = obj.success;
                    rMsg = obj.msgGroup;
                    return true;
                }
                else
                {
                   
                    rMsg = obj.msgGroup;
                    return false;
                }
            }
            else
            {

                rMsg = obj.msgGroup;
                return false;
            }

        }

        bool INote.Sendsms(NoteSend note, out NoteSendout sendout, out string rMsg)
        {
            sendout = new NoteSendout();
            rMsg = "没有用到的方法";
            return false;
        }

        /// <summary>
        /// 处理加载参数问题
        /// </summary>
        /// <param name="noteBase"></param>
        void INote.SetNoteBase(NoteBase noteBase)
        {
            // Only the reference is stored, and a later call replaces it.
            _notebase = noteBase;
        }


        #endregion 接口实现

    }
}
