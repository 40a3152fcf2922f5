/*
 * Sends a text message as a URL-encoded HTTP form post. SetNoteBase must run before Send, because
 * Send reads the account, secret and signature from the stored NoteBase. Send first checks its
 * inputs in a fixed order and returns at the first failure. It then prefixes the signature to the
 * content, hashes the secret to upper-case MD5, and Base64-encodes the UTF-8 content before
 * posting. The reply body either becomes the submission id or is turned into a Chinese status
 * message. Inquire and Sendsms only return false with a fixed message.
 */
using System;

using System.Linq;
using System.Text;

namespace NoteLib
{
    /// <summary>
    /// 杰腾达短信发送
    /// </summary>
    public class JTDSMSSEND : INote
    {
        #region 全局定义
        /// <summary>
        /// Assigned only by SetNoteBase. If it is still null, Send throws inside its try block and
        /// returns false with the exception message.
        /// </summary>
        NoteBase _notebase;
        /// <summary>
        /// Sent as the encode field, matching the UTF-8 bytes that content is converted to before
        /// Base64 encoding.
        /// </summary>
        private const string encode = "utf8";
        //编码类型
        private const string encodeType = "base64";
        #endregion 全局定义

        #region 接口实现

        /// <summary>
        /// 发送短信
        /// </summary>
        bool INote.Send(NoteSend noteSend, out NoteSendout noteSendout, out string rMsg)
        {
            bool IsOK = false;

            // Both out values are set before the try block, so every return path leaves a non-null
            // noteSendout and rMsg, including the catch.
            noteSendout = new NoteSendout();//短信发送返回参数
            rMsg = string.Empty;
            try
            {
                string url = noteSend.url;
                //用户账号
                string uid = _notebase.appKey;
                //接口密钥pwd
                string appSecret = _notebase.appSecret;
                //要发送的手机号,如果有多个手机号,则每个手机号之间使用逗号隔开
                string phone = noteSend.phone;
                //短信内容
                string content = noteSend.content;
                //扩展号
                string ExtendCode = noteSend.ExtendCode;
                //对端ID
                string out_id = noteSend.OutId;
                //定时发送时间
                string setTime = noteSend.setTime;
                              
                string signName = _notebase.SignName;
                // Each missing value returns false with its own message. The phone string is
                // passed on as given, so a comma-separated list is neither split nor checked here.
                if (string.IsNullOrEmpty(url))
                {
                    rMsg = "短信接口地址缺失";
                    return IsOK;
                }
                if (string.IsNullOrEmpty(uid))
                {
                    rMsg = "双方约定的用户账号缺失";
                    return IsOK;
                }
                if (string.IsNullOrEmpty(appSecret))
                {
                    rMsg = "双方约定的调用密钥缺失";
                    return IsOK;
                }
                if (string.IsNullOrEmpty(phone))
                {
                    rMsg = "接受短信的手机号码缺失！";
                    return IsOK;
                }
                // type is compared without a null check, so a null type throws and is reported
                // through the catch below.
                if (!noteSend.type.Equals("0"))
                {
                    rMsg = "短信内容参数type,应为0.";
                    return IsOK;
                }
                if (string.IsNullOrEmpty(content))
                {
                    rMsg = "短信参数不为空";
                    return IsOK;
                }
                if (!string.IsNullOrEmpty(signName))
                {
                    // The signature is joined directly with no separator, e.g. SignName "[S]" and
                    // content "hi" give "[S]hi".
                    content = signName + content;
                }
                //密钥MD5后转大写
                string pwd = NoteBaseUtil.MD5Encrypt(appSecret).ToUpper();

                // Converting the Unicode bytes to UTF-8 gives the same bytes as encoding content
                // straight to UTF-8. For example, "ab" becomes bytes 61 62 and then Base64 "YWI=".
                System.Text.Encoding unicode = System.Text.Encoding.Unicode;
                System.Text.Encoding utf8 = System.Text.Encoding.GetEncoding("UTF-8");
                byte[] unicodeBytes = unicode.GetBytes(content);
                byte[] utf8Bytes = System.Text.Encoding.Convert(unicode, utf8, unicodeBytes);

                string temptxt = System.Convert.ToBase64String(utf8Bytes);

                System.Text.StringBuilder paramValue = new System.Text.StringBuilder();
                paramValue.Append("uid=").Append(uid);
                paramValue.Append("&password=").Append(pwd);
                paramValue.Append("&mobile=").Append(phone);
                paramValue.Append("&encode=").Append(encode);
                // Base64 can contain '+', '/' and '=', so they are URL encoded before being
                // appended.
                paramValue.Append("&content=").Append(Uri.EscapeDataString(temptxt));
                // Optional fields are added only when non-empty, so the request carries no
                // extNumber, cid or schtime key otherwise.
                if (!string.IsNullOrEmpty(ExtendCode))
                {
                    paramValue.Append("&extNumber=").Append(ExtendCode);
                }
                if (!string.IsNullOrEmpty(out_id))
                {
                    paramValue.Append("&cid=").Append(out_id);
                }
                if (!string.IsNullOrEmpty(setTime))
                {
                    paramValue.Append("&schtime=").Append(setTime);
                }
                paramValue.Append("&encodeType=").Append(encodeType);
                // A null or empty body is reported as a failure with no status code, and
                // noteSendout.Code stays unset.
                string rMsgs = NoteBaseUtil.HttpPost(url, paramValue.ToString(), "application/x-www-form-urlencoded");
                if (string.IsNullOrEmpty(rMsgs))
                {
                    rMsg = "短信发送失败，无响应内容";
                    return false;
                }

                //返回值非0且不含负号表示发送成功
                if (!rMsgs.Equals("0") && rMsgs.IndexOf("-") < 0)
                {
                    // For example, a body of "12345" counts as success and is stored as both
                    // RequestId and taskid, while "0" or "-3" fall through to the error branch.
                    noteSendout.Code = "0";

                    //成功时返回值为提交ID
                    noteSendout.RequestId = rMsgs;
                    noteSendout.taskid = rMsgs;
                    IsOK = true;
                    return true;
                }
                else
                {

                    // Code keeps the raw body. A body that is not an integer maps to -1, and
                    // integers with no listed case get the generic suffix; for example, "0" gives
                    // errCode 0 and ",异常错误码".
                    noteSendout.Code = rMsgs;
                    int errCode = -1;
                    if (!int.TryParse(rMsgs, out errCode))
                    {
                        errCode = -1;
                    }

                    rMsg = "短信发送失败，状态码：" + errCode.ToString();
                    IsOK = false;
                    if (errCode == -2)
                    {
                        rMsg = rMsg + ",参数不能为空";
                    }
                    else if (errCode == -3)
                    {
                        rMsg = rMsg + ",账户信息验证不通过";
                    }
                    else if (errCode == -4)
                    {
                        rMsg = rMsg + ",余额不足";
                    }
                    else if (errCode == -5)
                    {
                        rMsg = rMsg + ",参数格式不正确";

                    }
                    else if (errCode == -6)
                    {
                        rMsg = rMsg + ",内容太长，短信内容长度不超500字";

                    }
                    else if (errCode == -8)
                    {
                        rMsg = rMsg + ",扩展长度不正确";

                    }
                    else if (errCode == -9)
                    {
                        rMsg = rMsg + ",Ip地址未授权";

                    }
                    else if (errCode == -990)
                    {
                        rMsg = rMsg + ",未知异常";

                    }
                    else
                    {
                        rMsg = rMsg + ",异常错误码";

                    }

                }
            }
            catch (Exception err)
            {
                // Exceptions from HttpPost, the MD5 helper or null inputs all end here with IsOK
                // false; fields not set before the throw keep their defaults.
                rMsg = "发送程序异常：" + err.Message;
                IsOK = false;
            }

            return IsOK;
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

        /// <summary>
        /// 处理加载参数问题
        /// </summary>
        /// <param name="noteBase"></param>
        void INote.SetNoteBase(NoteBase noteBase)
        {
            // Only the reference is stored, so Send sees the NoteBase values as they are at send
            // time, and a later call replaces the earlier one.
            _notebase = noteBase;
        }




        #endregion 接口实现
    }
}
