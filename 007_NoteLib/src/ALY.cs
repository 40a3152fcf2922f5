/*
 * Sends template SMS and looks up sent-message records through the Aliyun Acs core SDK's generic
 * CommonRequest call. Every method builds a fresh DefaultAcsClient from the RegionId, appKey and
 * appSecret of the NoteBase stored by SetNoteBase, so that call must come first, as NoteFactory
 * does. Send and Sendsms differ in parameter names and in how TemplateParam is passed, while
 * Inquire copies a paged detail list out of the reply. Replies arrive as JSON text and are
 * deserialized into NoteSendout or Querymessageout. A service Code of "OK" becomes "00" and true,
 * and any other code or caught SDK exception becomes false with a message in rMsg.
 */
using System;
using System.Collections.Generic;
using Aliyun.Acs.Core;
using Aliyun.Acs.Core.Http;
using Aliyun.Acs.Core.Exceptions;
using Aliyun.Acs.Core.Profile;
using Newtonsoft.Json;
using ALIYUNSendOUT = NoteLib.NoteSendout;
using ALIYUNQUERYOUT = NoteLib.Querymessageout;

namespace NoteLib
{
    public class ALY : INote
    {
        /// <summary>
        /// Configuration shared by all three calls; it stays null until SetNoteBase runs, and each
        /// call reads it at once.
        /// </summary>
        private NoteBase _notebase;
        /// <summary>
        /// Batch-style send: the phone, sign name and template code go under the *Json parameter
        /// names, and the template value is sent in wrapped form.
        /// </summary>
        bool INote.Send(NoteSend noteSend, out NoteSendout noteSendout, out string rMsg)
        {
            Messagecontent messagecontent = new Messagecontent();
            noteSendout = new NoteSendout();
            rMsg = string.Empty;
            string AccessKeyId = _notebase.appKey;
            string AccessKeySecret = _notebase.appSecret;
            // The caller's value becomes the code member of a small JSON object, e.g.
            // TemplateParam 1234 gives {"code":"1234"}; the value is inserted as is.
            messagecontent.TemplateParam = "{\"code\":\"" + noteSend.TemplateParam + "\"}";

            messagecontent.type = noteSend.type;
            // Only type "1" is accepted; any other type skips the request and returns false with
            // the fixed message in the else branch.
            if (messagecontent.type == "1" & messagecontent.TemplateParam != null)
            {
                IClientProfile profile = DefaultProfile.GetProfile(_notebase.RegionId, AccessKeyId, AccessKeySecret);
                DefaultAcsClient _client = new DefaultAcsClient(profile);
                CommonRequest request = new CommonRequest();
                request.Method = MethodType.POST;

                // The endpoint domain and Action come from the caller on each send, while Version,
                // sign name and template code come from NoteBase.
                request.Domain = noteSend.url;

                request.Version = _notebase.Version;

                request.Action = noteSend.Action;



                request.AddQueryParameters("PhoneNumberJson", noteSend.phone);

                request.AddQueryParameters("SignNameJson", _notebase.SignName);

                request.AddQueryParameters("TemplateCode", _notebase.TemplateCode);

                // TemplateParamJson is filled from the wrapped template parameter built above.
                request.AddQueryParameters("TemplateParamJson", messagecontent.TemplateParam);

                request.AddQueryParameters("SmsUpExtendCodeJson", noteSend.SmsUpExtendCode);

                try
                {
                    // response.Data is JSON text; it is mapped onto NoteSendout through the
                    // ALIYUNSendOUT alias, so the reply's member names must line up with
                    // NoteSendout's Code, Message, BizId and RequestId.
                    CommonResponse response = _client.GetCommonResponse(request);
                    string resultstr = response.Data;
                    ALIYUNSendOUT ALIYUNSendOUT = Newtonsoft.Json.JsonConvert.DeserializeObject<ALIYUNSendOUT>(resultstr);
                    // Success is judged only by Code "OK": the output then gets Code "00" and the
                    // reply's BizId and RequestId, and rMsg gets the reply Message.
                    if (ALIYUNSendOUT.Code == "OK")
                    {
                        noteSendout.Code = "00";
                        if (noteSendout.Code == "00")
                        {
                            noteSendout.BizId = ALIYUNSendOUT.BizId;
                            noteSendout.RequestId = ALIYUNSendOUT.RequestId;
                            rMsg = ALIYUNSendOUT.Message;
                            return true;
                        }
                        else
                        {
                            rMsg = ALIYUNSendOUT.Message;
                            return false;
                        }




                    }
                    else
                    {
                        // Any other Code leaves noteSendout.Code unset and passes the service
                        // Message back in rMsg.
                        rMsg = ALIYUNSendOUT.Message;
                        return false;
                    }

                }
                catch (ServerException ex)
                {
                    // SDK server and client exceptions both turn into false with the exception
                    // text; other exceptions, such as a JSON parse failure, are not caught here
                    // and reach the caller.
                    rMsg = ex.Message;
                    return false;
                }
                catch (ClientException ex)
                {
                    rMsg = ex.Message;
                    return false;
                }
//返回response.Data为Json格式的String


            }
            else
            {
                rMsg = "短信内容不能为空,type必须为1";
                return false;
            }
        }
        /// <summary>
        /// Queries send records by phone, date, page and BizId; on success the reply's detail list
        /// is copied into a new list on querymessageout.
        /// </summary>
        bool INote.Inquire(Querymessage querymessage, out Querymessageout querymessageout, out string rMsg)
        {
            querymessageout = new Querymessageout();

            rMsg = string.Empty;
            string AccessKeyId = _notebase.appKey;
            string AccessKeySecret = _notebase.appSecret;
            IClientProfile profile = DefaultProfile.GetProfile(_notebase.RegionId, AccessKeyId, AccessKeySecret);
            DefaultAcsClient _client = new DefaultAcsClient(profile);

            CommonRequest request = new CommonRequest();
            request.Method = MethodType.POST;

            request.Domain = querymessage.url;

            request.Version = _notebase.Version;

            request.Action = querymessage.Action;

            request.AddQueryParameters("PhoneNumber", querymessage.phone);

            request.AddQueryParameters("SendDate", querymessage.SendDate);

            // The paging values are longs sent as decimal text, e.g. PageSize 10 and CurrentPage 1
            // become "10" and "1".
            request.AddQueryParameters("PageSize", querymessage.PageSize.ToString());

            request.AddQueryParameters("CurrentPage", querymessage.CurrentPage.ToString());

            request.AddQueryParameters("BizId", querymessage.BizId);

            try
            {
                CommonResponse response = _client.GetCommonResponse(request);
                string resultstr = response.Data;
                
                ALIYUNQUERYOUT result = Newtonsoft.Json.JsonConvert.DeserializeObject<ALIYUNQUERYOUT>(resultstr);
                // On Code "OK" the result is marked "00", RequestId and TotalCount are copied, and
                // true is returned; the reply must contain SmsSendDetailDTOs, since its list is
                // iterated directly.
                if (result.Code == "OK")
                {
                    querymessageout.Code = "00";
                    if (querymessageout.Code == "00")
                    {
                        querymessageout.RequestId = result.RequestId;
                        querymessageout.TotalCount = result.TotalCount;

                        querymessageout.SmsSendDetailDTOs = new Smssenddetaildtos();
                        querymessageout.SmsSendDetailDTOs.SmsSendDetailDTO = new List<Smssenddetaildto>();
                        // Each detail is copied member by member into a fresh Smssenddetaildto, so
                        // the output shares no detail objects with the deserialized reply.
                        foreach (var item in result.SmsSendDetailDTOs.SmsSendDetailDTO)
                        {
                            Smssenddetaildto detail = new Smssenddetaildto();

                            detail.Content = item.Content;

                            detail.ErrCode = item.ErrCode;

                            detail.PhoneNum = item.PhoneNum;

                            detail.ReceiveDate = item.ReceiveDate;

                            detail.SendDate = item.SendDate;

                            detail.SendStatus = item.SendStatus;

                            detail.TemplateCode = item.TemplateCode;
                            querymessageout.SmsSendDetailDTOs.SmsSendDetailDTO.Add(detail);
                        }
                        rMsg = result.Message;



                    }
                    return true;
                }
                else
                {
                    // A non-OK Code returns false with the service Message; querymessageout keeps
                    // its empty defaults.
                    rMsg = result.Message;
                    return false;
                }
              
            }
            catch (ServerException ex)
            {
                rMsg = ex.Message;
                return false;
            }
            catch (ClientException ex)
            {
                rMsg = ex.Message;
                return false;
            }

        }



        /// <summary>
        /// Stores the reference itself, so later changes to that NoteBase are seen by the next
        /// call.
        /// </summary>
        void INote.SetNoteBase(NoteBase noteBase)
        {
            _notebase = noteBase;
        }

        /// <summary>
        /// Single-number send: it uses PhoneNumbers, SignName, TemplateCode, TemplateParam and
        /// SmsUpExtendCode, and otherwise follows the same type check, reply mapping and exception
        /// handling as Send.
        /// </summary>
        bool INote.Sendsms(NoteSend note, out NoteSendout sendout, out string rMsg)
        {
            Messagecontent messagecontent = new Messagecontent();
            sendout = new NoteSendout();
            rMsg = string.Empty;
            string AccessKeyId = _notebase.appKey;
            string AccessKeySecret = _notebase.appSecret;
            // The wrapped form only feeds the check below; the request sends note.TemplateParam
            // unchanged, so the caller passes the full template parameter text.
            messagecontent.TemplateParam = "{\"code\":\"" + note.TemplateParam + "\"}";

            messagecontent.type = note.type;
            if (messagecontent.type == "1" & messagecontent.TemplateParam != null)
            {
                IClientProfile profile = DefaultProfile.GetProfile(_notebase.RegionId, AccessKeyId, AccessKeySecret);
                DefaultAcsClient _client = new DefaultAcsClient(profile);
                CommonRequest request = new CommonRequest();
                request.Method = MethodType.POST;

                request.Domain = note.url;

                request.Version = _notebase.Version;

                request.Action = note.Action;

                request.AddQueryParameters("PhoneNumbers", note.phone);

                request.AddQueryParameters("SignName", _notebase.SignName);

                request.AddQueryParameters("TemplateCode", _notebase.TemplateCode);

                request.AddQueryParameters("TemplateParam", note.TemplateParam);

                request.AddQueryParameters("SmsUpExtendCode", note.SmsUpExtendCode);

                try
                {
                    CommonResponse response = _client.GetCommonResponse(request);
                    string resultstr = response.Data;
                    ALIYUNSendOUT ALIYUNSendOUT = Newtonsoft.Json.JsonConvert.DeserializeObject<ALIYUNSendOUT>(resultstr);
                    if (ALIYUNSendOUT.Code == "OK")
                    {
                        sendout.Code = "00";
                        if (sendout.Code == "00")
                        {
                            sendout.BizId = ALIYUNSendOUT.BizId;
                            sendout.RequestId = ALIYUNSendOUT.RequestId;
                            rMsg = ALIYUNSendOUT.Message;
                            return true;
                        }
                        else
                        {
                            rMsg = ALIYUNSendOUT.Message;
                            return false;
                        }




                    }
                    else
                    {
                        rMsg = ALIYUNSendOUT.Message;
                        return false;
                    }
                   
                }
                catch (ServerException ex)
                {
                    rMsg = ex.Message;
                    return false;
                }
                catch (ClientException ex)
                {
                    rMsg = ex.Message;
                    return false;
                }
//返回response.Data为Json格式的String


            }
            else
            {
                rMsg = "短信内容不能为空,type必须为1";
                return false;
            }
        }
    }
}
