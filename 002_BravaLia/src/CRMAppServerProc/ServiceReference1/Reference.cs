namespace CRMAppServerProc.ServiceReference1 {
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class SendSMSByKey_V1Response {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Name="SendSMSByKey_V1Response", Namespace="http://tempuri.org/", Order=0)]
        public CRMAppServerProc.ServiceReference1.SendSMSByKey_V1ResponseBody Body;
        
        public SendSMSByKey_V1Response() {
        }
        
        public SendSMSByKey_V1Response(CRMAppServerProc.ServiceReference1.SendSMSByKey_V1ResponseBody Body) {
            this.Body = Body;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://tempuri.org/")]
    public class SendSMSByKey_V1ResponseBody {
        
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue=false, Order=0)]
        public string SendSMSByKey_V1Result;

        public SendSMSByKey_V1ResponseBody() {
        }
        
        public SendSMSByKey_V1ResponseBody(string SendSMSByKey_V1Result) {
            this.SendSMSByKey_V1Result = SendSMSByKey_V1Result;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class ServiceSmsSoapClient : System.ServiceModel.ClientBase<CRMAppServerProc.ServiceReference1.ServiceSmsSoap>, CRMAppServerProc.ServiceReference1.ServiceSmsSoap {
        public ServiceSmsSoapClient() {
        }
        
        public ServiceSmsSoapClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        public ServiceSmsSoapClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceSmsSoapClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        public ServiceSmsSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CRMAppServerProc.ServiceReference1.RegistExResponse CRMAppServerProc.ServiceReference1.ServiceSmsSoap.RegistEx(CRMAppServerProc.ServiceReference1.RegistExRequest request) {
            return base.Channel.RegistEx(request);
        }

        public string RegistEx(string _softwareSerialNo, string _key, string _serialpass) {
            CRMAppServerProc.ServiceReference1.RegistExRequest inValue = new CRMAppServerProc.ServiceReference1.RegistExRequest();
            inValue.Body = new CRMAppServerProc.ServiceReference1.RegistExRequestBody();
            inValue.Body._softwareSerialNo = _softwareSerialNo;
            inValue.Body._key = _key;
            inValue.Body._serialpass = _serialpass;
            CRMAppServerProc.ServiceReference1.RegistExResponse retVal = ((CRMAppServerProc.ServiceReference1.ServiceSmsSoap)(this)).RegistEx(inValue);
            return retVal.Body.RegistExResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CRMAppServerProc.ServiceReference1.LogOutResponse CRMAppServerProc.ServiceReference1.ServiceSmsSoap.LogOut(CRMAppServerProc.ServiceReference1.LogOutRequest request) {
            return base.Channel.LogOut(request);
        }

        public string LogOut(string _softwareSerialNo, string _key) {
            CRMAppServerProc.ServiceReference1.LogOutRequest inValue = new CRMAppServerProc.ServiceReference1.LogOutRequest();
            inValue.Body = new CRMAppServerProc.ServiceReference1.LogOutRequestBody();
            inValue.Body._softwareSerialNo = _softwareSerialNo;
            inValue.Body._key = _key;
            CRMAppServerProc.ServiceReference1.LogOutResponse retVal = ((CRMAppServerProc.ServiceReference1.ServiceSmsSoap)(this)).LogOut(inValue);
            return retVal.Body.LogOutResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CRMAppServerProc.ServiceReference1.RegistDetailInfoResponse CRMAppServerProc.ServiceReference1.ServiceSmsSoap.RegistDetailInfo(CRMAppServerProc.ServiceReference1.RegistDetailInfoRequest request) {
            return base.Channel.RegistDetailInfo(request);
        }

        public string RegistDetailInfo(string _eName, string _linkName, string _phoneNum, string _mobile, string _email, string _fax, string _address, string _postcode) {
            CRMAppServerProc.ServiceReference1.RegistDetailInfoRequest inValue = new CRMAppServerProc.ServiceReference1.RegistDetailInfoRequest();
            inValue.Body = new CRMAppServerProc.ServiceReference1.RegistDetailInfoRequestBody();
            inValue.Body._eName = _eName;
            inValue.Body._linkName = _linkName;
            inValue.Body._phoneNum = _phoneNum;
            inValue.Body._mobile = _mobile;
            inValue.Body._email = _email;
            inValue.Body._fax = _fax;
            inValue.Body._address = _address;
            inValue.Body._postcode = _postcode;
            CRMAppServerProc.ServiceReference1.RegistDetailInfoResponse retVal = ((CRMAppServerProc.ServiceReference1.ServiceSmsSoap)(this)).RegistDetailInfo(inValue);
            return retVal.Body.RegistDetailInfoResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CRMAppServerProc.ServiceReference1.GetEachFeeResponse CRMAppServerProc.ServiceReference1.ServiceSmsSoap.GetEachFee(CRMAppServerProc.ServiceReference1.GetEachFeeRequest request) {
            return base.Channel.GetEachFee(request);
        }

        public double GetEachFee(string _softwareSerialNo, string _key) {
            CRMAppServerProc.ServiceReference1.GetEachFeeRequest inValue = new CRMAppServerProc.ServiceReference1.GetEachFeeRequest();
            inValue.Body = new CRMAppServerProc.ServiceReference1.GetEachFeeRequestBody();
            inValue.Body._softwareSerialNo = _softwareSerialNo;
            inValue.Body._key = _key;
            CRMAppServerProc.ServiceReference1.GetEachFeeResponse retVal = ((CRMAppServerProc.ServiceReference1.ServiceSmsSoap)(this)).GetEachFee(inValue);
            return retVal.Body.GetEachFeeResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CRMAppServerProc.ServiceReference1.ChargeUpResponse CRMAppServerProc.ServiceReference1.ServiceSmsSoap.ChargeUp(CRMAppServerProc.ServiceReference1.ChargeUpRequest request) {
            return base.Channel.ChargeUp(request);
        }
        
        public string ChargeUp(string softwareSerialNo, string key, string cardNo, string cardPass) {
            CRMAppServerProc.ServiceReference1.ChargeUpRequest inValue = new CRMAppServerProc.ServiceReference1.ChargeUpRequest();
            inValue.Body = new CRMAppServerProc.ServiceReference1.ChargeUpRequestBody();
            inValue.Body.softwareSerialNo = softwareSerialNo;
            inValue.Body.key = key;
            inValue.Body.cardNo = cardNo;
            inValue.Body.cardPass = cardPass;
            CRMAppServerProc.ServiceReference1.ChargeUpResponse retVal = ((CRMAppServerProc.ServiceReference1.ServiceSmsSoap)(this)).ChargeUp(inValue);
            return retVal.Body.ChargeUpResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CRMAppServerProc.ServiceReference1.SendSMSResponse CRMAppServerProc.ServiceReference1.ServiceSmsSoap.SendSMS(CRMAppServerProc.ServiceReference1.SendSMSRequest request) {
            return base.Channel.SendSMS(request);
        }

        public string SendSMS(string _sendTime, string _mobiles, string _smsContent) {
            CRMAppServerProc.ServiceReference1.SendSMSRequest inValue = new CRMAppServerProc.ServiceReference1.SendSMSRequest();
            inValue.Body = new CRMAppServerProc.ServiceReference1.SendSMSRequestBody();
            inValue.Body._sendTime = _sendTime;
            inValue.Body._mobiles = _mobiles;
            inValue.Body._smsContent = _smsContent;
            CRMAppServerProc.ServiceReference1.SendSMSResponse retVal = ((CRMAppServerProc.ServiceReference1.ServiceSmsSoap)(this)).SendSMS(inValue);
            return retVal.Body.SendSMSResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CRMAppServerProc.ServiceReference1.SendSMS_CYResponse CRMAppServerProc.ServiceReference1.ServiceSmsSoap.SendSMS_CY(CRMAppServerProc.ServiceReference1.SendSMS_CYRequest request) {
            return base.Channel.SendSMS_CY(request);
        }

        public string SendSMS_CY(string _sendTime, string _mobiles, string _smsContent, string _loginName, string _loginCode) {
            CRMAppServerProc.ServiceReference1.SendSMS_CYRequest inValue = new CRMAppServerProc.ServiceReference1.SendSMS_CYRequest();
            inValue.Body = new CRMAppServerProc.ServiceReference1.SendSMS_CYRequestBody();
            inValue.Body._sendTime = _sendTime;
            inValue.Body._mobiles = _mobiles;
            inValue.Body._smsContent = _smsContent;
            inValue.Body._loginName = _loginName;
            inValue.Body._loginCode = _loginCode;
            CRMAppServerProc.ServiceReference1.SendSMS_CYResponse retVal = ((CRMAppServerProc.ServiceReference1.ServiceSmsSoap)(this)).SendSMS_CY(inValue);
            return retVal.Body.SendSMS_CYResult;
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CRMAppServerProc.ServiceReference1.SendSMSByKeyResponse CRMAppServerProc.ServiceReference1.ServiceSmsSoap.SendSMSByKey(CRMAppServerProc.ServiceReference1.SendSMSByKeyRequest request) {
            return base.Channel.SendSMSByKey(request);
        }

        public string SendSMSByKey(string _softwareSerialNo, string _key, string _sendTime, string _mobiles, string _smsContent) {
            CRMAppServerProc.ServiceReference1.SendSMSByKeyRequest inValue = new CRMAppServerProc.ServiceReference1.SendSMSByKeyRequest();
            inValue.Body = new CRMAppServerProc.ServiceReference1.SendSMSByKeyRequestBody();
            inValue.Body._softwareSerialNo = _softwareSerialNo;
            inValue.Body._key = _key;
            inValue.Body._sendTime = _sendTime;
            inValue.Body._mobiles = _mobiles;
            inValue.Body._smsContent = _smsContent;
            CRMAppServerProc.ServiceReference1.SendSMSByKeyResponse retVal = ((CRMAppServerProc.ServiceReference1.ServiceSmsSoap)(this)).SendSMSByKey(inValue);
            return retVal.Body.SendSMSByKeyResult;
        }
        
        public double getBalanceGet() {
            return base.Channel.getBalanceGet();
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CRMAppServerProc.ServiceReference1.SerialPwdUpdResponse CRMAppServerProc.ServiceReference1.ServiceSmsSoap.SerialPwdUpd(CRMAppServerProc.ServiceReference1.SerialPwdUpdRequest request) {
            return base.Channel.SerialPwdUpd(request);
        }
        
        public string SerialPwdUpd(string softwareSerialNo, string key, string serialPwd, string serialPwdNew) {
            CRMAppServerProc.ServiceReference1.SerialPwdUpdRequest inValue = new CRMAppServerProc.ServiceReference1.SerialPwdUpdRequest();
            inValue.Body = new CRMAppServerProc.ServiceReference1.SerialPwdUpdRequestBody();
            inValue.Body.softwareSerialNo = softwareSerialNo;
            inValue.Body.key = key;
            inValue.Body.serialPwd = serialPwd;
            inValue.Body.serialPwdNew = serialPwdNew;
            CRMAppServerProc.ServiceReference1.SerialPwdUpdResponse retVal = ((CRMAppServerProc.ServiceReference1.ServiceSmsSoap)(this)).SerialPwdUpd(inValue);
            return retVal.Body.SerialPwdUpdResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CRMAppServerProc.ServiceReference1.SendSMS_V1Response CRMAppServerProc.ServiceReference1.ServiceSmsSoap.SendSMS_V1(CRMAppServerProc.ServiceReference1.SendSMS_V1Request request) {
            return base.Channel.SendSMS_V1(request);
        }
        
        public string SendSMS_V1(string _sendTime, string _mobiles, string _smsContent, string ActionCode, string IP) {
            CRMAppServerProc.ServiceReference1.SendSMS_V1Request inValue = new CRMAppServerProc.ServiceReference1.SendSMS_V1Request();
            inValue.Body = new CRMAppServerProc.ServiceReference1.SendSMS_V1RequestBody();
            inValue.Body._sendTime = _sendTime;
            inValue.Body._mobiles = _mobiles;
            inValue.Body._smsContent = _smsContent;
            inValue.Body.ActionCode = ActionCode;
            inValue.Body.IP = IP;
            CRMAppServerProc.ServiceReference1.SendSMS_V1Response retVal = ((CRMAppServerProc.ServiceReference1.ServiceSmsSoap)(this)).SendSMS_V1(inValue);
            return retVal.Body.SendSMS_V1Result;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        CRMAppServerProc.ServiceReference1.SendSMSByKey_V1Response CRMAppServerProc.ServiceReference1.ServiceSmsSoap.SendSMSByKey_V1(CRMAppServerProc.ServiceReference1.SendSMSByKey_V1Request request) {
            return base.Channel.SendSMSByKey_V1(request);
        }
        
        public string SendSMSByKey_V1(string _softwareSerialNo, string _key, string _sendTime, string _mobiles, string _smsContent, string ActionCode, string IP) {
            CRMAppServerProc.ServiceReference1.SendSMSByKey_V1Request inValue = new CRMAppServerProc.ServiceReference1.SendSMSByKey_V1Request();
            inValue.Body = new CRMAppServerProc.ServiceReference1.SendSMSByKey_V1RequestBody();
            inValue.Body._softwareSerialNo = _softwareSerialNo;
            inValue.Body._key = _key;
            inValue.Body._sendTime = _sendTime;
            inValue.Body._mobiles = _mobiles;
            inValue.Body._smsContent = _smsContent;
            inValue.Body.ActionCode = ActionCode;
            inValue.Body.IP = IP;
            CRMAppServerProc.ServiceReference1.SendSMSByKey_V1Response retVal = ((CRMAppServerProc.ServiceReference1.ServiceSmsSoap)(this)).SendSMSByKey_V1(inValue);
            return retVal.Body.SendSMSByKey_V1Result;
        }
    }
}
