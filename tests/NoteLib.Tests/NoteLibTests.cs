/*
 * Runs each SMS client that NoteFactory builds from a NoteBase against a local HTTP gateway
 * server, and checks both sides of the exchange: the out values and message the client returns,
 * and the fields the gateway recorded in Received. GatewayTest<T> owns one gateway per test-class
 * instance. It starts the gateway on the class's port in its constructor and disposes it
 * afterwards. xUnit constructs a new instance for every test, so each test sees a fresh gateway,
 * an empty Received list and an unmodified _base. The credentials each class registers in Accounts
 * or DevCodes decide whether the gateway accepts a request, and the failure tests change one
 * NoteBase or NoteSend field to break that match.
 */
using System;
using StandIns;
using Xunit;

namespace NoteLib.Tests
{
    /// <summary>Each test class starts its gateway's stand-in on its own port of 8201-8219.</summary>
    public abstract class GatewayTest<T> : IDisposable where T : StandInServer, new()
    {
        /// <summary>
        /// Created by the field initializer, which runs before the constructor body, so Gateway
        /// exists when the constructor calls Start.
        /// </summary>
        protected readonly T Gateway = new T();
        protected readonly string Url;

        /// <summary>
        /// Derived constructors add their accounts only after this body has run, so accounts are
        /// registered on a gateway that has already been started.
        /// </summary>
        protected GatewayTest(int port)
        {
            Url = "http://127.0.0.1:" + port + "/";
            Gateway.Start(Url);
        }

        /// <summary>
        /// Builds a new INote from the NoteBase's field values at the moment of the call, so tests
        /// that change noteType, appSecret or password do so before calling it.
        /// </summary>
        protected static INote Note(NoteBase noteBase) { return NoteFactory.CreateInstance(noteBase); }

        /// <summary>
        /// xUnit calls this after every test, and the next test of the same class starts a new
        /// gateway on the same port.
        /// </summary>
        public void Dispose() { Gateway.Dispose(); }
    }

    public class AlyTests : GatewayTest<SmsAliyunStandIn>
    {
        /// <summary>
        /// A fresh instance per test, so changing appSecret in the refusal test does not reach the
        /// other tests.
        /// </summary>
        private readonly NoteBase _base = new NoteBase { noteType = NoteType.ALY, appKey = "LTAIkey", appSecret = "aliSecret", RegionId = "cn-hangzhou",
            Version = "2017-05-25", SignName = "商场", TemplateCode = "SMS_100" };
        /// <summary>
        /// The key and secret match _base, so requests are accepted until a test replaces
        /// appSecret.
        /// </summary>
        public AlyTests() : base(8201) { Gateway.Accounts["LTAIkey"] = "aliSecret"; }

        [Fact]
        public void SendsmsSendsTheTemplateAndReturnsTheBizId()
        {
            // This client is given url as host and port without a scheme, while the other classes
            // pass the full Url.
            var ok = Note(_base).Sendsms(new NoteSend { url = "127.0.0.1:8201", Action = "SendSms", type = "1", phone = "13800138000",
                TemplateParam = "{\"code\":\"1234\"}" }, out NoteSendout outp, out string msg);
            Assert.True(ok, msg);
            // Assert.Single fails unless exactly one request was recorded and then returns that
            // record; the gateway names the number PhoneNum, although NoteSend calls it phone.
            var got = Assert.Single(Gateway.Received);
            Assert.Equal("13800138000", got["PhoneNum"]);
            Assert.Equal("商场", got["SignName"]);
            Assert.Equal("{\"code\":\"1234\"}", got["TemplateParam"]);
            Assert.Equal("00", outp.Code);
            Assert.Equal(got["BizId"], outp.BizId);
        }

        [Fact]
        public void SendPassesTheJsonListsToTheBatchSend()
        {
            // Send with SendBatchSms takes phone as a JSON array string, and the gateway records
            // one entry per number, in array order.
            var ok = Note(_base).Send(new NoteSend { url = "127.0.0.1:8201", Action = "SendBatchSms", type = "1",
                phone = "[\"13800138000\",\"13900139000\"]" }, out NoteSendout outp, out string msg);
            Assert.True(ok, msg);
            Assert.Equal(new[] { "13800138000", "13900139000" }, Gateway.Received.ConvertAll(r => r["PhoneNum"]));
            // outp.BizId matches the second record, which is the one for the last number in the
            // array.
            Assert.Equal(Gateway.Received[1]["BizId"], outp.BizId);
        }

        [Fact]
        public void InquireReportsWhatWasSent()
        {
            // The same INote sends and then queries, and the BizId from the send ties the query to
            // that message.
            INote note = Note(_base);
            note.Sendsms(new NoteSend { url = "127.0.0.1:8201", Action = "SendSms", type = "1", phone = "13800138000", TemplateParam = "{\"code\":\"5678\"}" },
                out NoteSendout sent, out string _);
            // SendDate is today's local date as yyyyMMdd, the day the message was just sent.
            var ok = note.Inquire(new Querymessage { url = "127.0.0.1:8201", Action = "QuerySendDetails", phone = "13800138000",
                SendDate = DateTime.Now.ToString("yyyyMMdd"), PageSize = 10, CurrentPage = 1, BizId = sent.BizId }, out Querymessageout found, out string msg);
            Assert.True(ok, msg);
            Assert.Equal("1", found.TotalCount);
            var detail = Assert.Single(found.SmsSendDetailDTOs.SmsSendDetailDTO);
            Assert.Equal("13800138000", detail.PhoneNum);
            // Only containment is checked: the recorded content must hold the code from
            // TemplateParam, whatever text surrounds it.
            Assert.Contains("5678", detail.Content);
        }

        [Fact]
        public void AWrongSecretIsRefusedByTheGateway()
        {
            // Accounts still holds the original secret, so the request's signature no longer
            // matches.
            _base.appSecret = "wrong";
            var ok = Note(_base).Sendsms(new NoteSend { url = "127.0.0.1:8201", Action = "SendSms", type = "1", phone = "13800138000", TemplateParam = "{}" },
                out NoteSendout _, out string msg);
            Assert.False(ok);
            Assert.Contains("SignatureDoesNotMatch", msg);
            Assert.Empty(Gateway.Received);
        }
    }

    public class TencentCloudTests : GatewayTest<SmsTencentStandIn>
    {
        /// <summary>
        /// AccessKeyId carries the value the gateway receives as SmsSdkAppid, while appKey and
        /// appSecret form the account pair registered below.
        /// </summary>
        private readonly NoteBase _base = new NoteBase { noteType = NoteType.TencentCloud, appKey = "AKIDtc", appSecret = "tcKey",
            AccessKeyId = "1400006666", SignName = "商场", TemplateCode = "449739" };
        public TencentCloudTests() : base(8202) { Gateway.Accounts["AKIDtc"] = "tcKey"; }

        [Fact]
        public void SendSignsTheRequestAndReturnsTheSerialNo()
        {
            var ok = Note(_base).Send(new NoteSend { url = Url, type = "1", phone = "13711112222", TemplateParam = "[\"1234\"]" },
                out NoteSendout outp, out string msg);
            Assert.True(ok, msg);
            var got = Assert.Single(Gateway.Received);
            // The bare 11-digit number arrives with +86 in front.
            Assert.Equal("+8613711112222", got["PhoneNumber"]);
            Assert.Equal("1400006666", got["SmsSdkAppid"]);
            // TemplateParam is a JSON array string and is forwarded unchanged as TemplateParamSet.
            Assert.Equal("[\"1234\"]", got["TemplateParamSet"]);
            // The gateway's SerialNo comes back in taskid rather than BizId.
            Assert.Equal(got["SerialNo"], outp.taskid);
        }

        [Fact]
        public void AnEmptyMobileIsNotSent()
        {
            // The client refuses an empty phone itself: the fixed message comes back and no
            // request reaches the gateway.
            var ok = Note(_base).Send(new NoteSend { url = Url, type = "1", phone = "", TemplateParam = "[\"1234\"]" }, out NoteSendout _, out string msg);
            Assert.False(ok);
            Assert.Equal("接受短信的手机号码缺失！", msg);
            Assert.Empty(Gateway.Received);
        }
    }

    public class DsphyyycTests : GatewayTest<SmsShortMessageSoapStandIn>
    {
        /// <summary>
        /// Only appSecret is set, and it reaches the gateway as devCode, the value DevCodes
        /// accepts.
        /// </summary>
        private readonly NoteBase _base = new NoteBase { noteType = NoteType.DSPHYYYC, appSecret = "DEV01" };
        public DsphyyycTests() : base(8203) { Gateway.DevCodes.Add("DEV01"); }

        [Fact]
        public void SendCallsTheSoapService()
        {
            // The SOAP endpoint's path is appended to Url, and with type "0" the content text
            // arrives unchanged.
            var ok = Note(_base).Send(new NoteSend { url = Url + "WebServices/WS_ShortMessage.asmx", type = "0", phone = "13800138000", content = "您的验证码 1234" },
                out NoteSendout _, out string msg);
            Assert.True(ok, msg);
            var got = Assert.Single(Gateway.Received);
            Assert.Equal("SendShortMessage4HYYYC_CY", got["op"]);
            Assert.Equal("DEV01", got["devCode"]);
            Assert.Equal("13800138000", got["mobile"]);
            Assert.Equal("您的验证码 1234", got["text"]);
        }

        [Fact]
        public void ARefusedSendReportsTheServiceAnswer()
        {
            // Here url is the bare Url and phone has three digits; the gateway refuses the send,
            // and its answer text follows the client's fixed prefix.
            var ok = Note(_base).Send(new NoteSend { url = Url, type = "0", phone = "123", content = "x" }, out NoteSendout _, out string msg);
            Assert.False(ok);
            Assert.Equal("短信发送失败，返回内容:mobile error", msg);
        }
    }

    public class JtdTests : GatewayTest<SmsJtdStandIn>
    {
        /// <summary>
        /// SignName, brackets included, is put in front of content before sending.
        /// </summary>
        private readonly NoteBase _base = new NoteBase { noteType = NoteType.JTDSMSSEND, appKey = "jtd01", appSecret = "jtdKey", SignName = "【商场】" };
        public JtdTests() : base(8204) { Gateway.Accounts["jtd01"] = "jtdKey"; }

        [Fact]
        public void SendPostsTheSignedBase64TextAndReturnsTheSubmitId()
        {
            // The question mark and angle brackets in content must survive the client's encoding
            // and the gateway's decoding, and OutId arrives as cid.
            var ok = Note(_base).Send(new NoteSend { url = Url, type = "0", phone = "13800138000", content = "会员积分到账?>>", OutId = "c9" },
                out NoteSendout outp, out string msg);
            Assert.True(ok, msg);
            var got = Assert.Single(Gateway.Received);
            Assert.Equal("【商场】会员积分到账?>>", got["content"]);
            Assert.Equal("c9", got["cid"]);
            Assert.Equal(got["id"], outp.taskid);
        }

        [Fact]
        public void AWrongKeyGivesTheAccountError()
        {
            _base.appSecret = "wrong";
            var ok = Note(_base).Send(new NoteSend { url = Url, type = "0", phone = "13800138000", content = "x" }, out NoteSendout outp, out string msg);
            Assert.False(ok);
            // outp is filled even on failure: Code holds the gateway status, and msg repeats it
            // with the status text after the client's prefix.
            Assert.Equal("-3", outp.Code);
            Assert.Equal("短信发送失败，状态码：-3,账户信息验证不通过", msg);
        }
    }

    public class MwptTests : GatewayTest<SmsMwptStandIn>
    {
        private readonly NoteBase _base = new NoteBase { noteType = NoteType.MWPTSEND, appKey = "J10001", appSecret = "mwKey" };
        public MwptTests() : base(8205) { Gateway.Accounts["J10001"] = "mwKey"; }

        [Fact]
        public void SendPostsGbkTextAndReturnsTheMsgId()
        {
            // The Chinese content is compared after the gateway has decoded it, so the client's
            // text encoding and the gateway's must agree.
            var ok = Note(_base).Send(new NoteSend { url = Url, type = "0", phone = "13800138000", content = "停车券已到账" }, out NoteSendout outp, out string msg);
            Assert.True(ok, msg);
            var got = Assert.Single(Gateway.Received);
            Assert.Equal("停车券已到账", got["content"]);
            // On success Code is "0" here, where the client for the first class gives "00".
            Assert.Equal("0", outp.Code);
            Assert.Equal(got["msgid"], outp.taskid);
        }

        [Fact]
        public void AWrongKeyGivesTheGatewayStatus()
        {
            _base.appSecret = "wrong";
            var ok = Note(_base).Send(new NoteSend { url = Url, type = "0", phone = "13800138000", content = "x" }, out NoteSendout _, out string msg);
            Assert.False(ok);
            // The gateway's negative status follows the client's prefix, and nothing was recorded.
            Assert.Equal("短信发送失败，状态码：-100002", msg);
            Assert.Empty(Gateway.Received);
        }
    }

    public class RoheyunxinTests : GatewayTest<SmsRoheStandIn>
    {
        /// <summary>
        /// The NoteBase holds no account name: the account key comes from NoteSend.cpcode, and
        /// appKey is the secret checked against it.
        /// </summary>
        private readonly NoteBase _base = new NoteBase { noteType = NoteType.ROHEYUNXIN, appKey = "roheKey", TemplateCode = "100" };
        public RoheyunxinTests() : base(8206) { Gateway.Accounts["cp01"] = "roheKey"; }

        [Fact]
        public void SendPostsTheSignedTemplateAndReturnsTheTaskId()
        {
            var ok = Note(_base).Send(new NoteSend { url = Url, cpcode = "cp01", phone = "13800138000", OutId = "01", TemplateParam = "1234" },
                out NoteSendout outp, out string msg);
            Assert.True(ok, msg);
            var got = Assert.Single(Gateway.Received);
            // TemplateParam 1234 is wrapped as {"code":" 1234"} with a space before the value, and
            // the exact string, space included, is asserted; TemplateCode arrives as templetid.
            Assert.Equal("{\"code\":\" 1234\"}", got["msg"]);
            Assert.Equal("100", got["templetid"]);
            Assert.Equal(got["taskid"], outp.taskid);
        }

        [Fact]
        public void AWrongKeyIsRefused()
        {
            // Only appKey changes while cpcode still names a registered account, so the signature
            // check fails.
            _base.appKey = "wrong";
            var ok = Note(_base).Send(new NoteSend { url = Url, cpcode = "cp01", phone = "13800138000", TemplateParam = "1" }, out NoteSendout _, out string msg);
            Assert.False(ok);
            Assert.Equal("签名校验失败", msg);
        }
    }

    public class ShangwulinghangTests : GatewayTest<SmsSwlhStandIn>
    {
        /// <summary>
        /// epid, User_Name and password make up the account, which the gateway keys as
        /// epid/User_Name.
        /// </summary>
        private readonly NoteBase _base = new NoteBase { noteType = NoteType.SHANGWULINGHANG, epid = "E1", User_Name = "u1", password = "p1" };
        public ShangwulinghangTests() : base(8207) { Gateway.Accounts["E1/u1"] = "p1"; }

        [Fact]
        public void SendPostsTheFormAndReadsTheXmlCode()
        {
            // msg is discarded, and success is judged by the return value and Code.
            var ok = Note(_base).Send(new NoteSend { url = Url, type = "0", phone = "13800138000", content = "欢迎光临", MsgID = "m1" },
                out NoteSendout outp, out string _);
            Assert.True(ok);
            Assert.Equal("00", outp.Code);
            var got = Assert.Single(Gateway.Received);
            Assert.Equal("欢迎光临", got["content"]);
            Assert.Equal("m1", got["MsgID"]);
        }

        [Fact]
        public void EmptyContentIsNotSent()
        {
            // The client refuses type "0" with empty content before any request is sent.
            var ok = Note(_base).Send(new NoteSend { url = Url, type = "0", phone = "13800138000", content = "" }, out NoteSendout _, out string msg);
            Assert.False(ok);
            Assert.Equal("短信内容为空,type不为0", msg);
            Assert.Empty(Gateway.Received);
        }
    }

    public class TddxTests : GatewayTest<SmsTddxStandIn>
    {
        /// <summary>
        /// ServiceCode, ChannelId and TermNo come from the NoteBase, while the operator account,
        /// OperID and OperPass, travels in each NoteSend.
        /// </summary>
        private readonly NoteBase _base = new NoteBase { noteType = NoteType.TDDX, ServiceCode = "SMS001", ChannelId = "CRM", TermNo = "T1" };
        public TddxTests() : base(8208) { Gateway.Accounts["op1"] = "pw1"; }

        [Fact]
        public void SendWrapsTheJsonInSoapAndReadsTheReturn()
        {
            var ok = Note(_base).Send(new NoteSend { url = Url, OperID = "op1", OperPass = "pw1", DesMobile = "13800138000", content = "生日快乐" },
                out NoteSendout outp, out string msg);
            Assert.True(ok, msg);
            var got = Assert.Single(Gateway.Received);
            Assert.Equal("13800138000", got["DesMobile"]);
            Assert.Equal("生日快乐", got["Content"]);
            // The gateway's id comes back as outp.data.ReturnCode, TermNo is echoed from the
            // NoteBase, and msg carries the gateway's success text even when ok is true.
            Assert.Equal(got["id"], outp.data.ReturnCode);
            Assert.Equal("T1", outp.TermNo);
            Assert.Equal("交易成功", msg);
        }

        [Fact]
        public void AWrongPasswordIsRefused()
        {
            var ok = Note(_base).Send(new NoteSend { url = Url, OperID = "op1", OperPass = "x", DesMobile = "13800138000", content = "x" },
                out NoteSendout _, out string msg);
            Assert.False(ok);
            Assert.Equal("操作员或密码错误", msg);
        }
    }

    public class MasTests : GatewayTest<SmsMasStandIn>
    {
        /// <summary>
        /// One NoteBase serves two client types: noteType is unset here, and each test sets it
        /// before Note builds the client; the account is keyed as ecName/User_Name.
        /// </summary>
        private readonly NoteBase _base = new NoteBase { ecName = "商场集团", User_Name = "ap1", password = "sk1", TemplateCode = "tpl9" };
        public MasTests() : base(8209) { Gateway.Accounts["商场集团/ap1"] = "sk1"; }

        [Fact]
        public void YmasSendsTheMacSignedTextAndReturnsSuccess()
        {
            _base.noteType = NoteType.YMAS;
            var ok = Note(_base).Send(new NoteSend { url = Url, phone = "13800138000", content = "会员日", sign = "sgn1", OutId = "" },
                out NoteSendout outp, out string msg);
            Assert.True(ok, msg);
            var got = Assert.Single(Gateway.Received);
            Assert.Equal("会员日", got["content"]);
            // On success msg holds the msgGroup the gateway assigned, not a status text.
            Assert.Equal(got["msgGroup"], msg);
            Assert.True(outp.success);
        }

        [Fact]
        public void YunmasSendsTheTemplate()
        {
            _base.noteType = NoteType.YUNMAS;
            // TemplateParam 8899 becomes {"code":"8899"} with no space before the value, unlike
            // the earlier template client, and TemplateCode arrives as templateId.
            var ok = Note(_base).Send(new NoteSend { url = Url, phone = "13800138000", TemplateParam = "8899", sign = "sgn1", OutId = "" },
                out NoteSendout _, out string msg);
            Assert.True(ok, msg);
            var got = Assert.Single(Gateway.Received);
            Assert.Equal("tpl9", got["templateId"]);
            Assert.Equal("{\"code\":\"8899\"}", got["params"]);
            Assert.Equal(got["msgGroup"], msg);
        }

        [Fact]
        public void AWrongSecretKeyIsRefused()
        {
            _base.noteType = NoteType.YMAS;
            _base.password = "x";
            var ok = Note(_base).Send(new NoteSend { url = Url, phone = "13800138000", content = "x", sign = "s" }, out NoteSendout outp, out string _);
            Assert.False(ok);
            // Code stays null on this refusal, and the gateway recorded nothing.
            Assert.Null(outp.Code);
            Assert.Empty(Gateway.Received);
        }
    }
}
