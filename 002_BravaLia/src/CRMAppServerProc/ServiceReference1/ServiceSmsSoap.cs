namespace CRMAppServerProc.ServiceReference1 {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="ServiceReference1.ServiceSmsSoap")]
    public interface ServiceSmsSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/RegistEx", ReplyAction="*")]
        CRMAppServerProc.ServiceReference1.RegistExResponse RegistEx(CRMAppServerProc.ServiceReference1.RegistExRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/LogOut", ReplyAction="*")]
        CRMAppServerProc.ServiceReference1.LogOutResponse LogOut(CRMAppServerProc.ServiceReference1.LogOutRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/RegistDetailInfo", ReplyAction="*")]
        CRMAppServerProc.ServiceReference1.RegistDetailInfoResponse RegistDetailInfo(CRMAppServerProc.ServiceReference1.RegistDetailInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/GetEachFee", ReplyAction="*")]
        CRMAppServerProc.ServiceReference1.GetEachFeeResponse GetEachFee(CRMAppServerProc.ServiceReference1.GetEachFeeRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ChargeUp", ReplyAction="*")]
        CRMAppServerProc.ServiceReference1.ChargeUpResponse ChargeUp(CRMAppServerProc.ServiceReference1.ChargeUpRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendSMS", ReplyAction="*")]
        CRMAppServerProc.ServiceReference1.SendSMSResponse SendSMS(CRMAppServerProc.ServiceReference1.SendSMSRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendSMS_CY", ReplyAction="*")]
        CRMAppServerProc.ServiceReference1.SendSMS_CYResponse SendSMS_CY(CRMAppServerProc.ServiceReference1.SendSMS_CYRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendSMSByKey", ReplyAction="*")]
        CRMAppServerProc.ServiceReference1.SendSMSByKeyResponse SendSMSByKey(CRMAppServerProc.ServiceReference1.SendSMSByKeyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/getBalanceGet", ReplyAction="*")]
        double getBalanceGet();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SerialPwdUpd", ReplyAction="*")]
        CRMAppServerProc.ServiceReference1.SerialPwdUpdResponse SerialPwdUpd(CRMAppServerProc.ServiceReference1.SerialPwdUpdRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendSMS_V1", ReplyAction="*")]
        CRMAppServerProc.ServiceReference1.SendSMS_V1Response SendSMS_V1(CRMAppServerProc.ServiceReference1.SendSMS_V1Request request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/SendSMSByKey_V1", ReplyAction="*")]
        CRMAppServerProc.ServiceReference1.SendSMSByKey_V1Response SendSMSByKey_V1(CRMAppServerProc.ServiceReference1.SendSMSByKey_V1Request request);
    }
}
