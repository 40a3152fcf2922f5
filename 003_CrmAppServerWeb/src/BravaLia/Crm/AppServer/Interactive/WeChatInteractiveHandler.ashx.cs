/*
 * Serves one HTTP endpoint that picks a WeChat-related operation from the service query value and
 * answers with single-line JSON. ProcessRequest reads the POST body as UTF-8 text and passes it
 * with the service code to DoResponse, whose switch calls one private handler per code. Each
 * handler rejects an empty body, then deserializes it with Json.NET or parses it as an integer,
 * and checks the required fields. It then either builds a failure through SpellFailJson, or calls
 * a processing class and serializes the CrmAppInterface that class returns. A GET request gets a
 * readiness text and database checks instead. Exceptions at each stage are caught into locals the
 * stages share, so a failure reply is still sent and the POST is still written to the interface
 * log with its timings.
 */
using System;
using System.Linq;
using System.Text;
using System.Web;
using System.IO;

using Newtonsoft.Json;

using BravaLia.Crm.AppServer;


/// <summary>
/// WeChatInteractiveHandler 的外部接口
/// 
/// 调用方法：http://serveraddress/appsvr/WeChatInteractiveHandler.ashx?service=serviceCode
///                service为查询串参数，业务串param为POST请求体
///                                                                 
/// 1、用户菜单点击提交
///     serviceCode: WeChat.submitMenuClickRecord
///     业务串param :  自定义JSON串，没有要求  
///     
/// 2、微信关注
///     serviceCode: WeChat.submitFollow
///     业务串param :  自定义JSON串，没有要求  
///     
/// 3、微信取消关注
///     serviceCode: WeChat.submitCancelFollow
///     业务串param :  自定义JSON串，没有要求  
///     
/// 4、关键提提交
///     serviceCode: WeChat.submitKeyWord
///     业务串param :  自定义JSON串，没有要求  
///     
/// 5、获取菜单定义数据
///     serviceCode: WeChat.getMenuDefine
///     业务串param :  自定义JSON串，没有要求  
///     
/// 6、获取菜单响应回复数据
///     serviceCode: WeChat.getMenuItemXml
///     业务串param :  自定义JSON串，没有要求  
///     
/// 7、获取问题列表数据
///     serviceCode: WeChat.getAnswerList
///     业务串param :  自定义JSON串，没有要求  
///     
/// 8、派发问题回复1
///     serviceCode: WeChat.makeAnswerInfoData
///     业务串param :  自定义JSON串，没有要求  
///     
/// 9、获取菜单功能url列表
///     serviceCode: WeChat.getMenuFuncList
///     业务串param :  自定义JSON串，没有要求  
///     
///10、提交卡券消费后微信商户平台发送至微信用户单次任务
///     serviceCode: WeChat.submitSendMessage
///     业务串param :  自定义JSON串，没有要求  
///     
///11、手动发送微信消息，获取微信用户
///     serviceCode: WeChat.getSendMessageUrl
///     业务串param :  自定义JSON串，没有要求  
///     
///12、CRM后台发送微信消息
///     serviceCode: WeChat.getCRMSendMessage
///     业务串param :  自定义JSON串，没有要求  
/// 
/// 13、获取卡券发送的微信数据集合
///     serviceCode: WeChat.getCouponRecords
///     业务串param :  自定义JSON串，没有要求  
/// 
/// 14、更新卡券发送状态给微信App的信号
///     serviceCode: WeChat.submitSendCoupon
///     业务串param :  自定义JSON串，没有要求  
///
/// 15、获取微信appkey
///     serviceCode: WeChat.getAccessToken
///     业务串param :  自定义JSON串，没有要求  
///     
/// 16、提交微信appkey
///     serviceCode: WeChat.submitAccessToken
///     业务串param :  自定义JSON串，没有要求  
///         
/// 18、获取微信APPID和参数   
///      serviceCode:WeChat.WeChatGetappIdParam
///     业务串param :  自定义JSON串，没有要求  
///     
/// 19、cent百度图片ocr识别接口   
///      serviceCode:WeChat.BaiduocrPicture
///     业务串param :  自定义JSON串，没有要求  
///     
/// 20、会员消费的消息集合通知   
///      serviceCode:WeChat.getSendTemplateMessageList
///     业务串param :  自定义JSON串，没有要求  
///     
/// 21、会员消费的发送消息请求的状态   
///      serviceCode:WeChat.updateSendTemplateMessage
///     业务串param :  自定义JSON串，没有要求  
/// 
///  应答格式
///  {
///      "timestamp":14455817370000,
///      "sysStatus":0,
///      "apiStatus":0,
///      "info":"成功"
///  }
///   timestamp :系统时间Ticks值, sysStatus：系统错误代码,0为正常,apiStatus：业务错误代码，0为正常，info：错误信息
///  以及业务root，object,array及其他自定义串
///     
/// 注意：序列化方法一律采用BravaLia.Crm.AppServer.CrmAppServerPlatform.Json_ToShortDateString
/// </summary>

namespace BravaLia.Crm.AppServer.Interactive
{
    /// <summary>
    /// Implements IHttpHandler with no instance fields, only string constants, so each request's
    /// state lives in ProcessRequest's locals and in the out parameters passed between the private
    /// methods.
    /// </summary>
    public class WeChatInteractiveHandler : IHttpHandler
    {
        //-------------------AppCode定义-----------------------------------------------
        private const string WeChatSubmitMenuClickRecord = "WeChat.submitMenuClickRecord";

        /// <summary>
        /// Each constant is compared with the service value by exact, case-sensitive string
        /// equality in DoResponse's switch, so a caller sending a different case gets an empty
        /// reply. Every value also starts with "WeChat", which ProcessRequest requires before it
        /// reads the body.
        /// </summary>
        private const string WeChatSubmitSubcribe = "WeChat.submitFollow";
        /// <summary>
        /// The two LoadBalance codes use the same request types as their plain counterparts, but
        /// WeChatKeyWordProc processes both of them, including the subscribe one.
        /// </summary>
        private const string WeChatSubmitSubscribeLoadBalance = "WeChat.submitSubscribeLoadBalance";
        private const string WeChatSubmitCancelSubcribe = "WeChat.submitCancelFollow";

        private const string WeChatSubmitKeyWord = "WeChat.submitKeyWord";
        private const string WeChatSubmitKeyWordLoadBalance = "WeChat.submitKeyWordLoadBalance";
        private const string WeChatGetMenuDefine = "WeChat.getMenuDefine";
        private const string WeChatGetMenuItemXml = "WeChat.getMenuItemXml";

        private const string WeChatGetAnswerList = "WeChat.getAnswerList";
        private const string WeChatMakeAnswerInfoData = "WeChat.makeAnswerInfoData";

        private const string WeChatGetMenuFuncList = "WeChat.getMenuFuncList";

        private const string WeChatSubmitSendMessage = "WeChat.submitSendMessage";
        private const string WeChatGetSendMessageUrl = "WeChat.getSendMessageUrl";
        private const string WeChatSubmitSendMessage_CentUsed = "WeChat.submitCentUsedSendMessage";

        private const string WeChatGetCRMSendMessage = "WeChat.getCRMSendMessage";

        /// <summary>
        /// Constant names and values differ here: WeChatGetCouponSendMessage carries
        /// "WeChat.getCouponRecords", and WeChatsubmitSendCoupon carries "WeChat.submitSendCoupon",
        /// which DoResponse sends to the update handler.
        /// </summary>
        private const string WeChatGetCouponSendMessage = "WeChat.getCouponRecords";

        private const string WeChatsubmitSendCoupon = "WeChat.submitSendCoupon";

        /// <summary>
        /// These two codes and WeChatGetappIdParam are the only services whose request and reply
        /// bodies are replaced with "***" in the logs that ProcessRequest writes.
        /// </summary>
        private const string WeChatGetAccessToken = "WeChat.getAccessToken";
        private const string WeChatSubmitAccessToken = "WeChat.submitAccessToken";

        private const string WeChatGetappIdParam = "WeChat.WeChatGetappIdParam";

        private const string WeChatBaiduOcrPicture = "WeChat.BaiduocrPicture";

        private const string WeChatGetSendTemplateMessageList = "WeChat.getSendTemplateMessageList";
        private const string WeChatUpdateSendTemplateMessage = "WeChat.updateSendTemplateMessage";

        /// <summary>
        /// Starts with an upper-case "Submit", unlike the other codes here, and the match is
        /// case-sensitive, so callers must send it exactly like this.
        /// </summary>
        private const string WeChatSubmitUsercode = "WeChat.SubmitUsercode";
        


        //---------------------------------------------------------------------------

        public void ProcessRequest(HttpContext context)
        {
            // Receives the text from the two database checks on a GET. Each check overwrites it,
            // and only non-empty text is written to the response.
            string useComp;
            // Start time of the request; both durations in the log are measured from it.
            DateTime begTime = DateTime.Now;
            string reqString = string.Empty;
            string respString = string.Empty;

            // These locals sit outside the try blocks, so later stages and the log still see
            // whatever was set before an exception.
            string service = string.Empty; //interface code
            string dataUrl = string.Empty;
            string appCodeText = string.Empty;
            // excepMessage and stackTrace are shared across the three stages. A non-empty
            // excepMessage from reading the request stops DoResponse from running and turns the
            // reply into a failure. A non-empty stackTrace at the end triggers the error log.
            string excepMessage = string.Empty;
            string stackTrace = string.Empty;
            bool isPublic = false;

            // Split points for the two logged durations: reading time up to beforDoRespTime, and
            // total time up to endDoRespTime.
            DateTime beforDoRespTime;
            DateTime endDoRespTime;

            //------------------------------------------------------
            try
            {
                // Set before the method check, so it applies to every reply, including the GET
                // text.
                context.Response.ContentType = "text/json; charset=utf-8";

                // The comparison upper-cases the method, so "post" and "POST" are treated alike.
                // Any other method leaves with an empty body, and because this return exits
                // ProcessRequest, nothing is logged for it either.
                if (!context.Request.HttpMethod.ToUpper().Equals("POST")
                    && !context.Request.HttpMethod.ToUpper().Equals("GET"))
                {
                    //default response
                    return;
                }

                // Used only for the url line of the interface log.
                dataUrl = context.Request.Url.ToString();
                service = context.Request.QueryString["service"];
                // m_authId is optional. It is handed to BaseUtil before the GET branch, so it is
                // already set both for the GET checks and for any handler that runs later in this
                // request.
                string mAuthId = context.Request.QueryString["m_authId"];

                BaseUtil.setMAuthId(mAuthId);

                // A GET acts as a health check: it writes a readiness line, then the results of
                // the database connection test and the table check, and never reaches DoResponse.
                if (context.Request.HttpMethod.ToUpper().Equals("GET"))
                {
                    context.Response.Write("<br>" + " WeChatInteractiveHandler 已可响应请求");
                    context.Response.Write("<br>");

                    //获取数据库环境信息
                    DbConnManager.TestDbConnect("CRMDB", out useComp);

                    // Nothing is written when the check returns empty text.
                    if (useComp.Length > 0)
                        context.Response.Write(useComp);

                    // Takes the same m_authId read above and reuses useComp for its result.
                    CrmAppServerPlatform.CheckTablesForRecordsAffectedAfterExecSql(out useComp, mAuthId);
                    if (useComp.Length > 0)
                        context.Response.Write(useComp);

                    // Returning here skips the CORS header, the business call and the interface
                    // log for GET requests.
                    return;
                }

                // The body is read only for services whose first six characters are "WeChat". A
                // missing service parameter, or one shorter than six characters, throws here, and
                // the catch below reports it as a failure reply. A service with another prefix
                // leaves reqString empty; DoResponse's switch then matches nothing and the reply
                // body is empty.
                if (service.Substring(0, 6).Equals("WeChat"))
                {
                    //-----------------------------业务Params解析------------------------------
                    Stream ism = context.Request.InputStream;
                    // The buffer is sized from the Content-Length header. A zero length gives an
                    // empty reqString, which every handler turns into the missing-parameter
                    // failure.
                    int bytesLen = context.Request.ContentLength;
                    byte[] bufferBytes = new byte[bytesLen];

                    int realReadLen = 0;
                    // Stream.Read may return fewer bytes than asked for, so the loop keeps reading
                    // into the rest of the buffer until the declared length is filled.
                    while (realReadLen < bytesLen)
                    {
                        int bytesRead = ism.Read(bufferBytes, realReadLen, bytesLen - realReadLen);
                        // A return of zero means the stream ended early, and the loop stops with
                        // what arrived. For example, a declared length of 100 with only 60 bytes
                        // sent leaves realReadLen at 60.
                        if (bytesRead <= 0)
                            break;
                        realReadLen += bytesRead;
                    }

                    // Decodes only the bytes actually read, so the unused tail of the buffer never
                    // reaches the handlers.
                    reqString = System.Text.Encoding.UTF8.GetString(bufferBytes, 0, realReadLen);

                }
            }
            catch (Exception ex)
            {

                // A failure while reading the request is recorded rather than rethrown, so the
                // code below can still send a failure reply and log the request.
                CrmAppServerPlatform.ParseException(out excepMessage, out stackTrace, out isPublic, ex);
            }

            //业务处理service
            beforDoRespTime = DateTime.Now;

            // The wildcard CORS header is added before the business call, so it is sent on both
            // success and failure replies to a POST.
            try
            {
                //加入跨域的请求头
                context.Response.AppendHeader("Access-Control-Allow-Origin", "*");
                //有异常时不再执行业务处理
                if (excepMessage.Length == 0)
                    DoResponse(service, reqString, out respString);
            }
            catch (Exception ex)
            {
                // Exceptions thrown inside a handler land here: for example int.Parse on a
                // non-numeric body, malformed JSON rejected by Json.NET, or an error from a
                // processing class. Each becomes a failure reply below.
                CrmAppServerPlatform.ParseException(out excepMessage, out stackTrace, out isPublic, ex);
            }

            try
            {
                // Any recorded exception replaces whatever reply was built, using failType 2. The
                // caller sees apiStatus 1 with the exception message as info.
                if (excepMessage.Length > 0)
                {
                    respString = SpellFailJson(2, excepMessage);
                }

                //-----------------------输出respondJson串-----------------------
                //convert to utf8 
                byte[] bytesRespond = System.Text.Encoding.UTF8.GetBytes(respString.ToString());

                // The UTF-8 bytes are written straight to the output stream. An empty respString,
                // as from an unmatched service code, writes no bytes.
                Stream osm = context.Response.OutputStream;
                osm.Write(bytesRespond, 0, bytesRespond.Length);
                osm.Flush();
            }
            catch (Exception ex)
            {
                // An exception while writing overwrites the recorded message and trace. At this
                // point it can only affect the error log, since the reply has already been
                // attempted.
                CrmAppServerPlatform.ParseException(out excepMessage, out stackTrace, out isPublic, ex);
            }

            // Taken after the reply is written, so the total duration includes writing the output.
            endDoRespTime = DateTime.Now;
            //-----------------------日志--------------------
            //写调用日志
            try
            {
                //令牌及应用参数类接口不记录报文内容
                bool hideBody = service == WeChatGetAccessToken
                    || service == WeChatSubmitAccessToken
                    || service == WeChatGetappIdParam;
                // For the token and app-parameter services, the body texts are masked in both the
                // interface log and the error log. Every other service logs them in full.
                string reqLogText = hideBody ? "***" : reqString;
                string respLogText = hideBody ? "***" : respString;

                // One builder serves both log entries; it is cleared before the second one is
                // built.
                StringBuilder strBufer = new StringBuilder();

                // Each entry records the service, the start time with milliseconds and the client
                // address, followed by the URL and the request and reply bodies.
                strBufer.Append("\r\n begin ").Append(service).Append(",")
                    .Append(begTime.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                    .Append(", ").Append(context.Request.UserHostAddress);
                strBufer.Append("\r\n url:").Append(dataUrl);
                strBufer.Append("\r\n req:\r\n ").Append(reqLogText);
                strBufer.Append("\r\n resp:\r\n ").Append(respLogText);
                strBufer.Append("\r\n end ").Append(endDoRespTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                // Two durations are logged, rounded to whole milliseconds by "f0": the time spent
                // before the business call, and the total time. For example, starting at
                // 10:00:00.000, reaching the business call at .012 and finishing at .130 logs "12,
                // 130 ms".
                strBufer.Append(", ").Append(beforDoRespTime.Subtract(begTime).TotalMilliseconds.ToString("f0"));
                strBufer.Append(", ").Append(endDoRespTime.Subtract(begTime).TotalMilliseconds.ToString("f0")).Append(" ms");
                strBufer.Append("\r\n");


                //记录交互操作
                Log_Interface.Info("WeChatInteractiveHandler", "ProcessRequest", strBufer.ToString());

                // The error log is written only when ParseException produced a non-empty stack
                // trace in one of the three stages. The interface log above is written in either
                // case.
                if (stackTrace.Length > 0)
                {
                    // Setting Length to zero clears the builder, so the error entry does not
                    // repeat the interface entry.
                    strBufer.Length = 0;
                    strBufer.Append("\r\n request ").Append(service).Append(",")
                        .Append(begTime.ToString("yyyy-MM-dd HH:mm:ss.fff"))
                        .Append(", ").Append(context.Request.UserHostAddress);
                    // The error entry repeats the request body, masked where applicable, but not
                    // the reply, and ends with the captured stack trace.
                    strBufer.Append("\r\n").Append(reqLogText);
                    strBufer.Append("\r\n error ").Append(endDoRespTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    strBufer.Append(", ").Append(beforDoRespTime.Subtract(begTime).TotalMilliseconds.ToString("f0"));
                    strBufer.Append(", ").Append(endDoRespTime.Subtract(begTime).TotalMilliseconds.ToString("f0")).Append(" ms");
                    strBufer.Append("\r\n").Append(stackTrace);

                    //记录交互操作+异常信息
                    CrmAppServerPlatform.WriteErrorLog(strBufer.ToString());
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Returning false tells ASP.NET not to reuse this instance for another request.
        /// </summary>
        public bool IsReusable
        {
            get { return false; }
        }

        /// <summary>
        /// 构成业务入口参数
        /// </summary>
        /// <param name="reqJsonStr">请求json串</param>
        private void DoResponse(string appCode, string reqJsonStr, out string respJsonStr)
        {
            // Assigned first because an out parameter must be set on every path. A service code
            // that matches no case leaves this empty string as the reply.
            respJsonStr = string.Empty;

            // Each case forwards the raw body unchanged; the handler decides whether it is JSON or
            // a bare integer.
            switch (appCode)
            {
                case WeChatSubmitMenuClickRecord:
                    WeChatServerSubmitMenuClickRecord(reqJsonStr, out respJsonStr);
                    break;

                case WeChatSubmitSubcribe:
                    WeChatServerSubmitSubcribe(reqJsonStr, out respJsonStr);
                    break;

                // Goes to a handler that validates like the plain subscribe one but processes
                // through WeChatKeyWordProc.
                case WeChatSubmitSubscribeLoadBalance:
                    WeChatServerSubmitSubscribeLoadBalance(reqJsonStr, out respJsonStr);
                    break;

                case WeChatSubmitCancelSubcribe:
                    WeChatServerSubmitCancelSubcribe(reqJsonStr, out respJsonStr);
                    break;

                case WeChatSubmitKeyWord:
                    WeChatServerSubmitKeyWord(reqJsonStr, out respJsonStr);
                    break;

                case WeChatSubmitKeyWordLoadBalance:
                    WeChatServerSubmitKeyWordLoadBalance(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetMenuDefine:
                    WeChatServerGetMenuDefine(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetMenuItemXml:
                    WeChatServerGetMenuItemXml(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetAnswerList:
                    WeChatServerGetAnswerList(reqJsonStr, out respJsonStr);
                    break;

                case WeChatMakeAnswerInfoData:
                    WeChatServerMakeAnswerInfoData(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetMenuFuncList:
                    WeChatServerGetMenuFuncList(reqJsonStr, out respJsonStr);
                    break;

                case WeChatSubmitSendMessage:
                    WeChatServerSubmitSendMessage(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetSendMessageUrl:
                    WeChatServerGetSendMessageUrl(reqJsonStr, out respJsonStr);
                    break;

                case WeChatSubmitSendMessage_CentUsed:
                    WeChatServerSubmitSendMessage_CentUsed(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetCRMSendMessage:
                    WeChatServerGetCRMSendMessage(reqJsonStr, out respJsonStr);
                    break;

                // The getCouponRecords code reaches WeChatServerGetCouponMessage, and
                // submitSendCoupon reaches the update handler below, despite the differing method
                // names.
                case WeChatGetCouponSendMessage:
                    WeChatServerGetCouponMessage(reqJsonStr, out respJsonStr);
                    break;

                case WeChatsubmitSendCoupon:
                    WeChatServerUpdateCouponMessage(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetAccessToken:
                    WeChatServerGetAccessToken(reqJsonStr, out respJsonStr);
                    break;

                case WeChatSubmitAccessToken:
                    WeChatServerSubmitAccessToken(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetappIdParam:
                    WeChatServerGetappIdParam(reqJsonStr, out respJsonStr);
                    break;

                case WeChatBaiduOcrPicture:
                    WeChatServerBaiduOcrPicture(reqJsonStr, out respJsonStr);
                    break;

                case WeChatGetSendTemplateMessageList:
                    WeChatServerGetSendTemplateMessageList(reqJsonStr, out respJsonStr);
                    break;

                case WeChatUpdateSendTemplateMessage:
                    WeChatServerUpdateSendTemplateMessage(reqJsonStr, out respJsonStr);
                    break;

                case WeChatSubmitUsercode:
                    WeChatServerSubmitUsercode(reqJsonStr, out respJsonStr);
                    break;

                // An unknown code produces no reply text, no failure JSON and no exception.
                default:
                    break;
            }

        }


        /// <summary>
        /// Builds the failure reply used by every handler and by ProcessRequest. A failType of 1
        /// sets sysStatus to 1. Any other value, including the 2 passed everywhere in this class,
        /// sets apiStatus to 1 and leaves sysStatus at its default.
        /// </summary>
        private string SpellFailJson(int failType, string msg)
        {
            CrmAppInterface apiObj = new CrmAppInterface();

            // The timestamp is computed by CrmEnCryptUtils.ConvertDateTimeInt from the current
            // local time, at the moment the failure is built.
            apiObj.timestamp = CrmEnCryptUtils.ConvertDateTimeInt(DateTime.Now);

            if (failType == 1)
                apiObj.sysStatus = 1; //异常1
            else
                apiObj.apiStatus = 1;//错误2
            //------------------
            apiObj.info = msg;

            // Serializing through Json_ToShortDateString and stripping CRLF pairs keeps the reply
            // on one line, the same as the successful replies each handler builds.
            return CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }

        /// <summary>
        /// Records a menu click, following the same pattern as the other handlers. An empty body
        /// fails at once; otherwise the body is deserialized and a chain of checks puts only the
        /// first missing field into responseText. A non-empty responseText becomes a failure reply
        /// before any processing class is called.
        /// </summary>
        private void WeChatServerSubmitMenuClickRecord(string reqJsonStr, out string respJsonStr)
        {
            // An out parameter must be assigned before the early returns below, hence this
            // default.
            respJsonStr = string.Empty;
            // The processing method takes apiObj as an out parameter, so whatever that method
            // assigns replaces this initial instance.
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            // A null or zero-length body, as from a missing or zero Content-Length, fails with the
            // generic missing-parameter message without any attempt to deserialize.
            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatMenuLog custMenuRecObj = new WeChatMenuLog();

            //-------------------------------------------           
            custMenuRecObj = JsonConvert.DeserializeObject<WeChatMenuLog>(reqJsonStr);

            // Json.NET returns null for a body that is the JSON literal null; that case is caught
            // here.
            if (responseText.Length == 0 && custMenuRecObj == null)
            {
                responseText = "非法请求：缺少必要参数data";
            }

            // Every check after the null check is guarded by responseText.Length == 0. This keeps
            // only the first error and stops these lines from reading fields of a null object. For
            // example, a null object sets the "data" message and all later checks are skipped.
            if (responseText.Length == 0 && string.IsNullOrEmpty(custMenuRecObj.sName))
            {
                responseText = "非法请求：缺少必要参数名称";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(custMenuRecObj.sInerCode))
            {
                responseText = "非法请求：缺少必要参数内部代码";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(custMenuRecObj.sOpenId))
            {
                responseText = "非法请求：缺少必要参数OpenId";
            }

            // Only negative values are rejected, so a PublicId of 0 passes.
            if (responseText.Length == 0 && custMenuRecObj.iPublicId < 0)
            {
                responseText = "非法请求：缺少必要参数PublicId";
            }

            // All validation results funnel into this single failure point, so exactly one message
            // is returned even when several fields are missing.
            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            // Reached only when the name, internal code and OpenId are present and PublicId is
            // non-negative.
            WeChatMenuProc.WeChatSubmitMenuClickRecord(out apiObj, custMenuRecObj);

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }

        /// <summary>
        /// Handles a follow event: requires a deserialized object with an OpenId and a non-negative
        /// PublicId, then calls WeChatSubcribeProc.
        /// </summary>
        private void WeChatServerSubmitSubcribe(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatSubcribeData subcribeObj = new WeChatSubcribeData();

            //-------------------------------------------           
            subcribeObj = JsonConvert.DeserializeObject<WeChatSubcribeData>(reqJsonStr);

            if (responseText.Length == 0 && subcribeObj == null)
            {
                responseText = "非法请求：缺少必要参数data";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(subcribeObj.sOpenId))
            {
                responseText = "非法请求：缺少必要参数OpenId";
            }

            if (responseText.Length == 0 && subcribeObj.iPublicId < 0)
            {
                responseText = "非法请求：缺少必要参数PublicId";
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatSubcribeProc.WeChatSubmitSubcribe(out apiObj, subcribeObj);

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }


        /// <summary>
        /// Validates exactly as the follow handler does (OpenId and non-negative PublicId), but
        /// passes the data to WeChatKeyWordProc rather than WeChatSubcribeProc.
        /// </summary>
        private void WeChatServerSubmitSubscribeLoadBalance(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatSubcribeData subcribeObj = new WeChatSubcribeData();

            //-------------------------------------------           
            subcribeObj = JsonConvert.DeserializeObject<WeChatSubcribeData>(reqJsonStr);

            if (responseText.Length == 0 && subcribeObj == null)
            {
                responseText = "非法请求：缺少必要参数data";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(subcribeObj.sOpenId))
            {
                responseText = "非法请求：缺少必要参数OpenId";
            }

            if (responseText.Length == 0 && subcribeObj.iPublicId < 0)
            {
                responseText = "非法请求：缺少必要参数PublicId";
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatKeyWordProc.WeChatSubmitSubscribeLoadBalance(out apiObj, subcribeObj);

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }

        /// <summary>
        /// Handles an unfollow with the same checks as the follow handler, passing the data to a
        /// different WeChatSubcribeProc method.
        /// </summary>
        private void WeChatServerSubmitCancelSubcribe(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatSubcribeData subcribeObj = new WeChatSubcribeData();

            //-------------------------------------------           
            subcribeObj = JsonConvert.DeserializeObject<WeChatSubcribeData>(reqJsonStr);

            if (responseText.Length == 0 && subcribeObj == null)
            {
                responseText = "非法请求：缺少必要参数data";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(subcribeObj.sOpenId))
            {
                responseText = "非法请求：缺少必要参数OpenId";
            }

            if (responseText.Length == 0 && subcribeObj.iPublicId < 0)
            {
                responseText = "非法请求：缺少必要参数PublicId";
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatSubcribeProc.WeChatSubmitCancelSubcribe(out apiObj, subcribeObj);

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }

        /// <summary>
        /// Keyword submission checks six things in order: object present, OpenId, non-negative
        /// PublicId, keyword, keyword ID and reply content. The first one missing is the one
        /// reported.
        /// </summary>
        private void WeChatServerSubmitKeyWord(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatKeyWordData keyWordObj = new WeChatKeyWordData();

            //-------------------------------------------           
            keyWordObj = JsonConvert.DeserializeObject<WeChatKeyWordData>(reqJsonStr);

            if (responseText.Length == 0 && keyWordObj == null)
            {
                responseText = "非法请求：缺少必要参数data";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(keyWordObj.sOpenId))
            {
                responseText = "非法请求：缺少必要参数OpenId";
            }

            if (responseText.Length == 0 && keyWordObj.iPublicId < 0)
            {
                responseText = "非法请求：缺少必要参数PublicId";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(keyWordObj.sAsk))
            {
                responseText = "非法请求：缺少必要参数关键词";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(keyWordObj.sAskId))
            {
                responseText = "非法请求：缺少必要参数关键词ID";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(keyWordObj.sContent))
            {
                responseText = "非法请求：缺少必要参数回复信息";
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatKeyWordProc.WeChatSubmitKeyWord(out apiObj, keyWordObj);

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }

        /// <summary>
        /// Same request type as the keyword handler, but checks only OpenId, PublicId and the reply
        /// content; sAsk and sAskId are not required here.
        /// </summary>
        private void WeChatServerSubmitKeyWordLoadBalance(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatKeyWordData keyWordObj = new WeChatKeyWordData();

            //-------------------------------------------           
            keyWordObj = JsonConvert.DeserializeObject<WeChatKeyWordData>(reqJsonStr);

            if (responseText.Length == 0 && keyWordObj == null)
            {
                responseText = "非法请求：缺少必要参数data";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(keyWordObj.sOpenId))
            {
                responseText = "非法请求：缺少必要参数OpenId";
            }

            if (responseText.Length == 0 && keyWordObj.iPublicId < 0)
            {
                responseText = "非法请求：缺少必要参数PublicId";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(keyWordObj.sContent))
            {
                responseText = "非法请求：缺少必要参数回复输入信息";
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatKeyWordProc.WeChatSubmitKeyWordLoadBalance(out apiObj, keyWordObj);

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }

        /// <summary>
        /// The body here is not JSON but a bare integer in text form, such as "12". int.Parse
        /// throws on anything else, including a quoted "\"12\"", and ProcessRequest turns that into
        /// a failure reply.
        /// </summary>
        private void WeChatServerGetMenuDefine(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            // The parsed integer is passed straight to WeChatMenuProc with no range check.
            WeChatMenuProc.WeChatGetMenuDefine(out apiObj,int.Parse(reqJsonStr));

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }

        /// <summary>
        /// Requires a deserialized object with a non-empty sNbdm before WeChatMenuProc is asked for
        /// the item.
        /// </summary>
        private void WeChatServerGetMenuItemXml(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatGetMenuItemXml wcGetMenu = new WeChatGetMenuItemXml();
            wcGetMenu=JsonConvert.DeserializeObject<WeChatGetMenuItemXml>(reqJsonStr);

            if (responseText.Length == 0 && wcGetMenu == null)
            {
                responseText = "非法请求：缺少必要参数data";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(wcGetMenu.sNbdm))
            {
                responseText = "非法请求：缺少必要参数内部代码";
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatMenuProc.WeChatGetMenuItemXml(out apiObj,wcGetMenu);

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }

        /// <summary>
        /// Takes a bare integer body, like the menu-definition handler. A non-numeric body throws
        /// in int.Parse and ProcessRequest reports it.
        /// </summary>
        private void WeChatServerGetAnswerList(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatAskAnswerProc.WeChatGetAnswerList(out apiObj,int.Parse(reqJsonStr));

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }

        /// <summary>
        /// Same bare-integer body as the answer-list handler, passed to a different
        /// WeChatAskAnswerProc method.
        /// </summary>
        private void WeChatServerMakeAnswerInfoData(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatAskAnswerProc.WeChatMakeAnswerInfoData(out apiObj,int.Parse(reqJsonStr));

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }

        /// <summary>
        /// Requires a deserialized object with a non-empty sType before calling WeChatMenuProc.
        /// </summary>
        private void WeChatServerGetMenuFuncList(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatGetMenuFunc wcGetMenu = new WeChatGetMenuFunc();
            wcGetMenu = JsonConvert.DeserializeObject<WeChatGetMenuFunc>(reqJsonStr);

            if (responseText.Length == 0 && wcGetMenu == null)
            {
                responseText = "非法请求：缺少必要参数data";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(wcGetMenu.sType))
            {
                responseText = "非法请求：缺少必要参数接口类型";
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatMenuProc.WeChatGetMenuFuncList(out apiObj,wcGetMenu);

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }

        /// <summary>
        /// Requires the member ID, the consumption record ID and an isSearch value, checked in that
        /// order.
        /// </summary>
        private void WeChatServerSubmitSendMessage(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            SendWeChatSendMassageData sendWcSendMsgObj = new SendWeChatSendMassageData();

            //-------------------------------------------           
            sendWcSendMsgObj = JsonConvert.DeserializeObject<SendWeChatSendMassageData>(reqJsonStr);

            if (responseText.Length == 0 && sendWcSendMsgObj == null)
            {
                responseText = "非法请求：缺少必要参数data";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(sendWcSendMsgObj.MemberId))
            {
                responseText = "非法请求：缺少必要参数会员ID";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(sendWcSendMsgObj.ServerBillId))
            {
                responseText = "非法请求：缺少必要参数消费记录ID";
            }

            // Compared with null rather than with a value, so any isSearch that is present passes,
            // whatever it holds.
            if (responseText.Length == 0 && sendWcSendMsgObj.isSearch ==null)
            {
                responseText = "非法请求：缺少必要参数isSearch";
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatSendMessageProc.WeChatSubmitSendMessage(out apiObj, sendWcSendMsgObj);

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }

        /// <summary>
        /// Takes a bare integer body, which is parsed and wrapped as the publicId of a new
        /// getSendPram object.
        /// </summary>
        private void WeChatServerGetSendMessageUrl(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }


            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            // The object initializer sets only publicId; every other member keeps its default.
            WeChatSendMessageProc.WeChatGetSendMessageUrl(out apiObj, new getSendPram { publicId = int.Parse(reqJsonStr) });

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }

        /// <summary>
        /// Like the send-message handler but without the consumption record ID check: only the
        /// member ID and isSearch are required.
        /// </summary>
        private void WeChatServerSubmitSendMessage_CentUsed(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            SendWeChatSendMassageData_CentUsed sendWcSendMsgObj = new SendWeChatSendMassageData_CentUsed();

            //-------------------------------------------           
            sendWcSendMsgObj = JsonConvert.DeserializeObject<SendWeChatSendMassageData_CentUsed>(reqJsonStr);

            if (responseText.Length == 0 && sendWcSendMsgObj == null)
            {
                responseText = "非法请求：缺少必要参数data";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(sendWcSendMsgObj.MemberId))
            {
                responseText = "非法请求：缺少必要参数会员ID";
            }

            if (responseText.Length == 0 && sendWcSendMsgObj.isSearch == null)
            {
                responseText = "非法请求：缺少必要参数isSearch";
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatSendMessageProc.WeChatSubmitSendMessage_CentUsed(out apiObj, sendWcSendMsgObj);

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }


        /// <summary>
        /// Only requires the body to deserialize to a non-null object; no individual field is
        /// checked before WeChatSendMessageProc receives it.
        /// </summary>
        private void WeChatServerGetCRMSendMessage(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }


            SendSellMessageFromCRM sellMessageObj = new SendSellMessageFromCRM();
            sellMessageObj = JsonConvert.DeserializeObject<SendSellMessageFromCRM>(reqJsonStr);

            if (responseText.Length == 0 && sellMessageObj == null)
            {
                responseText = "非法请求：缺少必要参数data";
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatSendMessageProc.WeChatGetCRMSendMessage(out apiObj, sellMessageObj);

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }

        /// <summary>
        /// Only requires a non-null deserialized object; publicid then chooses which method builds
        /// the coupon records.
        /// </summary>
        private void WeChatServerGetCouponMessage(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            postdata SendCouponMessageList = new postdata();
            SendCouponMessageList = JsonConvert.DeserializeObject<postdata>(reqJsonStr);

            if (responseText.Length == 0 && SendCouponMessageList == null)
            {
                responseText = "非法请求：缺少必要参数data";
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            // A publicid below 9000 goes to WeChatGetCouponSendMessage, and any value of 9000 or
            // more goes to WeChatGetCouponSendMessageAPP. For example, 8999 takes the first and
            // 9000 takes the second.
            if (SendCouponMessageList.publicid < 9000) WeChatSendMessageProc.WeChatGetCouponSendMessage(out apiObj, SendCouponMessageList); else WeChatSendMessageProc.WeChatGetCouponSendMessageAPP(out apiObj, SendCouponMessageList);

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }

        /// <summary>
        /// Serves the submitSendCoupon code and only requires a non-null object before
        /// WeChatUpdateCouponSendMessage is called.
        /// </summary>
        private void WeChatServerUpdateCouponMessage(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            postdatajlbh SendCouponMessageList = new postdatajlbh();
            SendCouponMessageList = JsonConvert.DeserializeObject<postdatajlbh>(reqJsonStr);

            if (responseText.Length == 0 && SendCouponMessageList == null)
            {
                responseText = "非法请求：缺少必要参数data";
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

           WeChatSendMessageProc.WeChatUpdateCouponSendMessage(out apiObj, SendCouponMessageList);

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }

        /// <summary>
        /// Takes a bare integer body parsed with int.Parse; ProcessRequest reports a non-numeric
        /// body as a failure. Its body and reply are masked in the logs.
        /// </summary>
        private void WeChatServerGetAccessToken(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatAccesstokenProc.WeChatGetAccessToken(out apiObj, int.Parse(reqJsonStr));

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }

        /// <summary>
        /// Requires tokenVaildTime and then access_token. Both missing cases report the same
        /// generic message, so the reply does not say which one was absent.
        /// </summary>
        private void WeChatServerSubmitAccessToken(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            
            AccessToken accessToken = new AccessToken();

            //-------------------------------------------           
            accessToken = JsonConvert.DeserializeObject<AccessToken>(reqJsonStr);

            if (responseText.Length == 0 && accessToken == null)
            {
                responseText = "非法请求：缺少必要参数data";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(accessToken.tokenVaildTime))
            {
                responseText = "非法请求：缺少必要参数";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(accessToken.access_token))
            {
                responseText = "非法请求：缺少必要参数";
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatAccesstokenProc.WeChatSubmitAccessToken(out apiObj, accessToken);

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }

        //获取微信APPID和参数
        private void WeChatServerGetappIdParam(string reqJsonStr, out string respJsonStr)
        {
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            // The deserialized object is passed on without any field checks here.
            Param_WeChatAPPID appObj = new Param_WeChatAPPID();

            //-------------------------------------------           
            appObj = JsonConvert.DeserializeObject<Param_WeChatAPPID>(reqJsonStr);

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatAccesstokenProc.WeChatGetappIdParam(out apiObj, appObj);

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }

        // 利用百度ocr图片识别接口
        private void WeChatServerBaiduOcrPicture(string reqJsonStr, out string respJsonStr)
        {
            // Requires a deserialized object with a non-empty imgurl before the picture is passed
            // on.
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            PictureInfo pictureInfo = new PictureInfo();

            //-------------------------------------------           
            pictureInfo = JsonConvert.DeserializeObject<PictureInfo>(reqJsonStr);

            if (responseText.Length == 0 && pictureInfo == null)
            {
                responseText = "非法请求：缺少必要参数data";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(pictureInfo.imgurl))
            {
                responseText = "非法请求：缺少必要参数";
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            // The recognition call goes through WeChatVipCalcRSaleBillCent rather than one of the
            // WeChat-named processing classes.
            WeChatVipCalcRSaleBillCent.WeChatBaiduocrPicture(out apiObj, pictureInfo);

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }


        //会员消费的微信消息集合通知
        private void WeChatServerGetSendTemplateMessageList(string reqJsonStr, out string respJsonStr)
        {
            // Only requires a non-null deserialized object before WeChatSendMessageProc builds the
            // list.
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            // Starts as null instead of a new instance, with the same effect, since
            // deserialization assigns it straight away.
            GetSendTemplateMessageParam transferObj = null;
            

            //-------------------------------------------           
            transferObj = JsonConvert.DeserializeObject<GetSendTemplateMessageParam>(reqJsonStr);

            if (responseText.Length == 0 && transferObj == null)
            {
                responseText = "非法请求：缺少必要参数data";
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            // WeChatGetCouponSendMessageA builds the template-message list from the
            // GetSendTemplateMessageParam exactly as it was deserialized.
            WeChatSendMessageProc.WeChatGetCouponSendMessageA(out apiObj, transferObj);

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }


        //会员消费的微信消息更新请求
        private void WeChatServerUpdateSendTemplateMessage(string reqJsonStr, out string respJsonStr)
        {
            // Requires a positive billId and a non-negative status.
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            UpdateSendTemplateMessageParam wxMessageUpdateObj = null;


            //-------------------------------------------           
            wxMessageUpdateObj = JsonConvert.DeserializeObject<UpdateSendTemplateMessageParam>(reqJsonStr);

            if (responseText.Length == 0 && wxMessageUpdateObj == null)
            {
                responseText = "非法请求：缺少必要参数data";
            }

            // Zero is rejected along with negative values, so billId must be at least 1.
            if (responseText.Length == 0 && wxMessageUpdateObj.billId <= 0)
            {
                responseText = "非法请求：缺少必要参数billId";
            }

            // Unlike billId, a status of 0 passes; only negative values are rejected.
            if (responseText.Length == 0 && wxMessageUpdateObj.status < 0)
            {
                responseText = "非法请求：缺少必要参数status";
            }
           
            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            WeChatSendMessageProc.WeChatUpdateSendTemplateMessage(out apiObj, wxMessageUpdateObj);

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }
        //获取手机用户openid信息返回卡劵二维码信息
        private void WeChatServerSubmitUsercode(string reqJsonStr, out string respJsonStr)
        {
            // Requires usercardcode and then unionid; both report the same generic message.
            respJsonStr = string.Empty;
            CrmAppInterface apiObj = new CrmAppInterface();
            string responseText = string.Empty;

            if (reqJsonStr == null || reqJsonStr.Length == 0)
            {
                responseText = "非法请求：缺少必要参数";

                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            wechatdatacard wechatcardobj = new wechatdatacard();

            //-------------------------------------------           
            wechatcardobj = JsonConvert.DeserializeObject<wechatdatacard>(reqJsonStr);

            if (responseText.Length == 0 && wechatcardobj == null)
            {
                responseText = "非法请求：缺少必要参数data";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(wechatcardobj.usercardcode))
            {
                responseText = "非法请求：缺少必要参数";
            }

            if (responseText.Length == 0 && string.IsNullOrEmpty(wechatcardobj.unionid))
            {
                responseText = "非法请求：缺少必要参数";
            }

            if (responseText.Length > 0)
            {
                respJsonStr = SpellFailJson(2, responseText);
                return;
            }

            // Called through its fully qualified name in the BravaLia.Crm.AppServer namespace.
            BravaLia.Crm.AppServer.WeChatSubcribeProc.WeChatSubmitUsercode(out apiObj, wechatcardobj);

            //-------------------------输出转成Json------------------
            respJsonStr = CrmAppServerPlatform.Json_ToShortDateString(apiObj).Replace("\r\n", "");
        }
    }
}
