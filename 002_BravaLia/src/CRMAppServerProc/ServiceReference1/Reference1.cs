// Message contracts of the SMS SOAP service client (ServiceSmsSoap, http://tempuri.org/), in the
// pattern of Reference.cs: each operation's request/response wraps a Body data contract.
namespace CRMAppServerProc.ServiceReference1 {
    
    /// <summary>
    /// IsWrapped=false means no extra element named after this class is written, so the Body member
    /// alone becomes the SOAP body content under the element name RegistEx, and the service sees
    /// that element rather than this type's name.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class RegistExRequest {
        /// <summary>
        /// Name, Namespace and Order here fix the outer body element, so renaming this field or the
        /// class leaves the wire format unchanged while editing these values changes it.
        /// </summary>
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RegistEx", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.RegistExRequestBody Body;
    }
    
    /// <summary>
    /// Data members are written in the contract's namespace, and this namespace is kept equal to
    /// the body element's namespace so the children of RegistEx sit in the same namespace as their
    /// parent.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class RegistExRequestBody {
        /// <summary>
        /// With no Name set, the field name itself, leading underscore included, is the XML element
        /// name, so renaming the field changes the message; EmitDefaultValue=false leaves the
        /// element out entirely when the value is null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string _softwareSerialNo;
        /// <summary>
        /// Order fixes the element sequence as _softwareSerialNo, then _key, then _serialpass, and
        /// changing a number reorders the XML the service receives.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string _key;
        /// <summary>
        /// The lowercase spelling of _serialpass is part of the element name, and XML names are
        /// case-sensitive, so it must stay exactly as written.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string _serialpass;
    }
    
    /// <summary>
    /// Mirrors the request: the reply's body content is read from an element named RegistExResponse
    /// into Body.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class RegistExResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RegistExResponse", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.RegistExResponseBody Body;
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class RegistExResponseBody {
        /// <summary>
        /// Filled from the reply; if the service sends no RegistExResult element, this non-required
        /// member is left null instead of causing an error.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string RegistExResult;
    }
    
    /// <summary>
    /// Same message layout as RegistEx, but its body carries only the serial number and key.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class LogOutRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="LogOut", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.LogOutRequestBody Body;
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class LogOutRequestBody {
        /// <summary>
        /// Same element names and Order values as the first two members of RegistExRequestBody, so
        /// the service receives the same two leading elements.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string _softwareSerialNo;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string _key;
    }
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class LogOutResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="LogOutResponse", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.LogOutResponseBody Body;
    }
    
    /// <summary>
    /// As with the other string results, a reply without a LogOutResult element leaves this field
    /// null.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class LogOutResponseBody {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string LogOutResult;
    }
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class RegistDetailInfoRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RegistDetailInfo", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.RegistDetailInfoRequestBody Body;
    }
    
    /// <summary>
    /// This body carries no _softwareSerialNo or _key, and its eight contact fields go out at Order
    /// 0 to 7; any left null are omitted, so the service may receive fewer than eight elements.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class RegistDetailInfoRequestBody {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string _eName;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string _linkName;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string _phoneNum;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string _mobile;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string _email;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string _fax;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string _address;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=7)]
        public string _postcode;
    }
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class RegistDetailInfoResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="RegistDetailInfoResponse", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.RegistDetailInfoResponseBody Body;
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class RegistDetailInfoResponseBody {
        /// <summary>
        /// Read like the other string results: absent in the reply means null here.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string RegistDetailInfoResult;
    }
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetEachFeeRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetEachFee", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.GetEachFeeRequestBody Body;
    }
    
    /// <summary>
    /// Holds the same two members, in the same order, as LogOutRequestBody.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetEachFeeRequestBody {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string _softwareSerialNo;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string _key;
    }
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class GetEachFeeResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="GetEachFeeResponse", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.GetEachFeeResponseBody Body;
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class GetEachFeeResponseBody {
        /// <summary>
        /// Unlike every string member in these contracts, this double keeps EmitDefaultValue at its
        /// default of true, so a result of 0 is still written; on read, a missing element also
        /// leaves it at 0.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(Order=0)]
        public double GetEachFeeResult;
    }
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class ChargeUpRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ChargeUp", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.ChargeUpRequestBody Body;
    }
    
    /// <summary>
    /// These members have no leading underscore, so the elements are named softwareSerialNo, key,
    /// cardNo and cardPass, unlike the _softwareSerialNo and _key used by RegistEx, LogOut,
    /// GetEachFee and the ByKey sends; copying values between bodies must keep each spelling.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class ChargeUpRequestBody {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string softwareSerialNo;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string key;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string cardNo;
        /// <summary>
        /// cardPass at Order 3 follows cardNo at Order 2, completing the four-element sequence the
        /// operation expects.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string cardPass;
    }
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class ChargeUpResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="ChargeUpResponse", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.ChargeUpResponseBody Body;
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class ChargeUpResponseBody {
        /// <summary>
        /// A reply without a ChargeUpResult element leaves this field null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string ChargeUpResult;
    }
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SendSMSRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendSMS", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.SendSMSRequestBody Body;
    }
    
    /// <summary>
    /// Carries the send time, mobiles and content only, with no serial number or key; the ByKey
    /// variants place _softwareSerialNo and _key at Order 0 and 1, shifting these three fields to
    /// Order 2 to 4.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class SendSMSRequestBody {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string _sendTime;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string _mobiles;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string _smsContent;
    }
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SendSMSResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendSMSResponse", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.SendSMSResponseBody Body;
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class SendSMSResponseBody {
        /// <summary>
        /// Left null when the reply has no SendSMSResult element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string SendSMSResult;
    }
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SendSMS_CYRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendSMS_CY", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.SendSMS_CYRequestBody Body;
    }
    
    /// <summary>
    /// Same first three members as SendSMSRequestBody at Order 0 to 2, followed by _loginName at
    /// Order 3 and _loginCode at Order 4.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class SendSMS_CYRequestBody {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string _sendTime;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string _mobiles;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string _smsContent;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string _loginName;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string _loginCode;
    }
    
    /// <summary>
    /// Reply contract for SendSMS_CY, read from an element named SendSMS_CYResponse.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SendSMS_CYResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendSMS_CYResponse", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.SendSMS_CYResponseBody Body;
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class SendSMS_CYResponseBody {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string SendSMS_CYResult;
    }
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SendSMSByKeyRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendSMSByKey", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.SendSMSByKeyRequestBody Body;
    }
    
    /// <summary>
    /// Holds the same five members as SendSMSRequestBody plus the serial number and key; for
    /// example, _mobiles moves from Order 1 there to Order 3 here.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class SendSMSByKeyRequestBody {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string _softwareSerialNo;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string _key;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string _sendTime;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string _mobiles;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string _smsContent;
    }
    
    /// <summary>
    /// Reply contract for SendSMSByKey, read from an element named SendSMSByKeyResponse.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SendSMSByKeyResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendSMSByKeyResponse", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.SendSMSByKeyResponseBody Body;
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class SendSMSByKeyResponseBody {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string SendSMSByKeyResult;
    }
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SerialPwdUpdRequest {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SerialPwdUpd", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.SerialPwdUpdRequestBody Body;
    }
    
    /// <summary>
    /// Like ChargeUpRequestBody, these members have no underscore, so the elements are
    /// softwareSerialNo, key, serialPwd and serialPwdNew.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class SerialPwdUpdRequestBody {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string softwareSerialNo;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string key;
        /// <summary>
        /// serialPwd at Order 2 precedes serialPwdNew at Order 3, and swapping the two Order values
        /// changes the element sequence the service receives.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string serialPwd;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string serialPwdNew;
    }
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SerialPwdUpdResponse {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SerialPwdUpdResponse", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.SerialPwdUpdResponseBody Body;
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class SerialPwdUpdResponseBody {
        /// <summary>
        /// Left null when the reply has no SerialPwdUpdResult element.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string SerialPwdUpdResult;
    }
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SendSMS_V1Request {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendSMS_V1", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.SendSMS_V1RequestBody Body;
    }
    
    /// <summary>
    /// Extends SendSMSRequestBody's three members with ActionCode and IP at Order 3 and 4; these
    /// two use Pascal-case names without an underscore, so their elements are named exactly
    /// ActionCode and IP.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class SendSMS_V1RequestBody {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string _sendTime;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string _mobiles;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string _smsContent;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string ActionCode;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string IP;
    }
    
    /// <summary>
    /// Reply contract for SendSMS_V1, read from an element named SendSMS_V1Response.
    /// </summary>
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SendSMS_V1Response {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendSMS_V1Response", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.SendSMS_V1ResponseBody Body;
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class SendSMS_V1ResponseBody {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string SendSMS_V1Result;
    }
    
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SendSMSByKey_V1Request {
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendSMSByKey_V1", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.SendSMSByKey_V1RequestBody Body;
    }
    
    /// <summary>
    /// Combines SendSMSByKeyRequestBody's five members with the V1 pair, so ActionCode and IP move
    /// to Order 5 and 6 because the serial number and key take Order 0 and 1.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class SendSMSByKey_V1RequestBody {
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string _softwareSerialNo;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=1)]
        public string _key;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=2)]
        public string _sendTime;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=3)]
        public string _mobiles;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=4)]
        public string _smsContent;
        /// <summary>
        /// Same element names as in SendSMS_V1RequestBody, only at higher Order values, so the
        /// sequence here has seven elements when none are null.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=5)]
        public string ActionCode;
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=6)]
        public string IP;
    }
}
