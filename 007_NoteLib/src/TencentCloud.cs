/*
 * Sends a template SMS through the Tencent Cloud SMS SDK. Send checks the endpoint, secret id and
 * key, SdkAppId, phone, type "1" and parameters in that order, returning false with a message at
 * the first gap. It then builds a TC3-SHA256 POST client for the given endpoint and a request for
 * one +86 number. Only the first entry of the reply's status list decides the result. Send catches
 * every exception and returns it as false with its message; Inquire and Sendsms only return false.
 */
using NoteLib;
using System;
using System.Collections.Generic;
using System.Linq;
using TencentCloud.Common;
using TencentCloud.Common.Profile;
using TencentCloud.Sms.V20190711;
using TencentCloud.Sms.V20190711.Models;
using Newtonsoft.Json;

namespace NoteLib
{
    public class TencentCloud : INote
    {

        private NoteBase _notebase;
        /// <summary>
        /// Compared with the upper-cased reply code, so ok and OK both count as success.
        /// </summary>
        private const string Ret_Success_Code = "OK";
        bool INote.Send(NoteSend noteSend, out NoteSendout noteSendout, out string rMsg)
        {

            bool IsSendMsm = false;
            noteSendout = new NoteSendout();
            rMsg = string.Empty;
            try
            {
                string Send_URL = noteSend.url;                     //指定域名
                string Account_Code = _notebase.appKey;               //密钥appKey
                string Account_PWD = _notebase.appSecret;           //密钥appSecret
                string SdkAppId = _notebase.AccessKeyId;     //SDK开通时,指定的SdkAppid
                string sShow = _notebase.SignName;       //标准短信签名
                string tId = _notebase.TemplateCode;       //标准短信模板
                string to_mobile = noteSend.phone;              //接收短信的手机号码

                string mParams = noteSend.TemplateParam;                 //接收短信的具体参数内容


                if (string.IsNullOrEmpty(Send_URL))
                {
                    rMsg = "短信接口,指定域名缺失";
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
                if (string.IsNullOrEmpty(SdkAppId))
                {
                    rMsg = "调用SDK,缺失SdkAppid";
                    return IsSendMsm;
                }

                if (string.IsNullOrEmpty(to_mobile))
                {
                    rMsg = "接受短信的手机号码缺失！";
                    return IsSendMsm;
                }
                // A null type throws here and is reported through the catch below.
                if (!noteSend.type.Equals("1"))
                {
                    rMsg = "短信内容参数type,应为1,模板短信";
                    return IsSendMsm;
                }
                if (string.IsNullOrEmpty(mParams))
                {
                    rMsg = "短信参数不为空";
                    return IsSendMsm;
                }

                Credential cred = new Credential
                {
                    SecretId = Account_Code,
                    SecretKey = Account_PWD
                };


                ClientProfile clientProfile = new ClientProfile();
                clientProfile.SignMethod = ClientProfile.SIGN_TC3SHA256;    // 指定签名算法

                global::TencentCloud.Common.Profile.HttpProfile httpProfile = new global::TencentCloud.Common.Profile.HttpProfile();
                httpProfile.ReqMethod = "POST";
                httpProfile.Timeout = 10;                                   // 请求连接超时时间，单位为秒(post请求默认值是60秒)
                httpProfile.Endpoint = Send_URL;    // 指定接入地域域名，默认就近接入
                // Null when the variable is unset; the value is handed to the SDK as its proxy
                // setting.
                httpProfile.WebProxy = Environment.GetEnvironmentVariable("HTTPS_PROXY");    //如果要访问外网，需要设置代理
                clientProfile.HttpProfile = httpProfile;

                // The region argument is an empty string; the endpoint comes from httpProfile.
                var client = new global::TencentCloud.Sms.V20190711.SmsClient(cred, "", clientProfile);


                // ExtendCode, SenderId and SessionContext are all left empty below.
                var req = new SendSmsRequest();

                //短信应用ID: 短信SdkAppId在 [短信控制台] 添加应用后生成的实际SdkAppId，示例如1400006666
                req.SmsSdkAppid = SdkAppId;

                //短信签名内容: 使用 UTF-8 编码(后期帮你加上~)
                req.Sign = sShow;

                //短信码号扩展号: 默认未开通，如需开通请联系 [sms helper]
                req.ExtendCode = "";

                //下发手机号码，采用 E.164 标准，+[国家或地区码][手机号]
                //示例如：+8613711112222， 其中前面有一个+号 ，86为国家码，13711112222为手机号，最多不要超过200个手机号
                req.SenderId = "";

                //设置于我们发送附加字符串
                req.SessionContext = "";

                List<string> PhoneNumSetlist = new List<string>();
                // +86 is always prefixed, so phone must be the national number: 13711112222
                // becomes +8613711112222, while +8613711112222 would become +86+8613711112222.
                PhoneNumSetlist.Add("+86" + to_mobile);

                req.PhoneNumberSet = PhoneNumSetlist.ToArray();

                //// 模板参数: 若无模板参数，则设置为空
                req.TemplateID = tId;


              
                // mParams must be a JSON array of strings, e.g. ["1234","5"] gives two template
                // values; other text throws and is caught below.
                req.TemplateParamSet = JsonConvert.DeserializeObject<string[]>(mParams);
                //模板 ID: 必须填写已审核通过的模板 ID。模板ID可登录 [短信控制台] 查看


                SendSmsResponse resp = client.SendSmsSync(req);
                // RequestId is kept before the status check, so it is returned on failure too.
                noteSendout.RequestId = resp.RequestId;
                if (resp.SendStatusSet != null && resp.SendStatusSet.Length > 0)
                {
                   

                    // Only the first status is read, matching the single number sent; a null Code
                    // there throws on ToUpper and is caught.
                    noteSendout.Code = resp.SendStatusSet[0].Code;

                    if (resp.SendStatusSet[0].Code.ToUpper() == Ret_Success_Code)
                    {

                        // SerialNo becomes taskid, and rMsg stays empty on success.
                        noteSendout.taskid = resp.SendStatusSet[0].SerialNo;

                        return true;

                    }
                    else
                    {

                        rMsg = "短信发送失败：code=" + noteSendout.Code + "，msg：" + resp.SendStatusSet[0].Message;
                        return false;
                    }
                }
                else
                {
                    rMsg = "短信发送失败，无返回内容!";
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Every exception type lands here, so Send itself never throws; it returns false
                // with the exception text.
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

        void INote.SetNoteBase(NoteBase noteBase)
        {
            _notebase = noteBase;
        }

        bool INote.Sendsms(NoteSend note, out NoteSendout sendout, out string rMsg)
        {
            sendout = new NoteSendout();
            rMsg = "没有用到的方法";
            return false;
        }
    }
}
