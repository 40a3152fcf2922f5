namespace NoteLib
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "WS_ShortMessageSoap", Namespace = "http://sms.gateway.example:8200/WebServices")]
    public class WS_ShortMessage : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
    
        private System.Threading.SendOrPostCallback SendShortMessage4TestOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4HYJF_ICOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4HYJF_TXOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4YYJD_ICOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4HYG_ICOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4ZPT_ICOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4UX_ICOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage_VervifyCodeOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4DWVerifyOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4YXOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4HROperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4verifyOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4verify_hdOperationCompleted;
        private System.Threading.SendOrPostCallback CheckVerifyCodeOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage_MassOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4verify_NewOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4DSYXOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4BXFYTXOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4BirthdayTXOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4HYSQ_ICOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4HYWL_ICOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4HYCW_ICOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4HYYY_ICOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4Lottery_IC2OperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4HYTEST_ICOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4HYDrareTix_ICOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4YLZF_ICOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4HYSH_ICOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4Lottery_ICOperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4HYJF_IC2OperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4HYJF_TX2OperationCompleted;
        private System.Threading.SendOrPostCallback SendShortMessage4HYYYC_CYOperationCompleted;
        
        public WS_ShortMessage() {
            this.Url = "http://sms.gateway.example:8200/WebServices/WS_ShortMessage.asmx";
        }
        
        public event SendShortMessage4TestCompletedEventHandler SendShortMessage4TestCompleted;
        
        public event SendShortMessage4HYJF_ICCompletedEventHandler SendShortMessage4HYJF_ICCompleted;
        
        public event SendShortMessage4HYJF_TXCompletedEventHandler SendShortMessage4HYJF_TXCompleted;
        
        public event SendShortMessage4YYJD_ICCompletedEventHandler SendShortMessage4YYJD_ICCompleted;
        
        public event SendShortMessage4HYG_ICCompletedEventHandler SendShortMessage4HYG_ICCompleted;
        
        public event SendShortMessage4ZPT_ICCompletedEventHandler SendShortMessage4ZPT_ICCompleted;
        
        public event SendShortMessage4UX_ICCompletedEventHandler SendShortMessage4UX_ICCompleted;
        
        public event SendShortMessage_VervifyCodeCompletedEventHandler SendShortMessage_VervifyCodeCompleted;
        
        public event SendShortMessage4DWVerifyCompletedEventHandler SendShortMessage4DWVerifyCompleted;
        
        public event SendShortMessage4YXCompletedEventHandler SendShortMessage4YXCompleted;
        
        public event SendShortMessage4HRCompletedEventHandler SendShortMessage4HRCompleted;
        
        public event SendShortMessage4verifyCompletedEventHandler SendShortMessage4verifyCompleted;
        
        public event SendShortMessage4verify_hdCompletedEventHandler SendShortMessage4verify_hdCompleted;
        
        public event CheckVerifyCodeCompletedEventHandler CheckVerifyCodeCompleted;
        
        public event SendShortMessage_MassCompletedEventHandler SendShortMessage_MassCompleted;
        
        public event SendShortMessage4verify_NewCompletedEventHandler SendShortMessage4verify_NewCompleted;
        
        public event SendShortMessage4DSYXCompletedEventHandler SendShortMessage4DSYXCompleted;
        
        public event SendShortMessage4BXFYTXCompletedEventHandler SendShortMessage4BXFYTXCompleted;
        
        public event SendShortMessage4BirthdayTXCompletedEventHandler SendShortMessage4BirthdayTXCompleted;
        
        public event SendShortMessage4HYSQ_ICCompletedEventHandler SendShortMessage4HYSQ_ICCompleted;
        
        public event SendShortMessage4HYWL_ICCompletedEventHandler SendShortMessage4HYWL_ICCompleted;
        
        public event SendShortMessage4HYCW_ICCompletedEventHandler SendShortMessage4HYCW_ICCompleted;
        
        public event SendShortMessage4HYYY_ICCompletedEventHandler SendShortMessage4HYYY_ICCompleted;
        
        public event SendShortMessage4Lottery_IC2CompletedEventHandler SendShortMessage4Lottery_IC2Completed;
        
        public event SendShortMessage4HYTEST_ICCompletedEventHandler SendShortMessage4HYTEST_ICCompleted;
        
        public event SendShortMessage4HYDrareTix_ICCompletedEventHandler SendShortMessage4HYDrareTix_ICCompleted;
        
        public event SendShortMessage4YLZF_ICCompletedEventHandler SendShortMessage4YLZF_ICCompleted;
        
        public event SendShortMessage4HYSH_ICCompletedEventHandler SendShortMessage4HYSH_ICCompleted;
        
        public event SendShortMessage4Lottery_ICCompletedEventHandler SendShortMessage4Lottery_ICCompleted;
        
        public event SendShortMessage4HYJF_IC2CompletedEventHandler SendShortMessage4HYJF_IC2Completed;
        
        public event SendShortMessage4HYJF_TX2CompletedEventHandler SendShortMessage4HYJF_TX2Completed;
        
        public event SendShortMessage4HYYYC_CYCompletedEventHandler SendShortMessage4HYYYC_CYCompleted;
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4Test", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4Test(string devCode, string mobile, string verifyMsg) {
            object[] results = this.Invoke("SendShortMessage4Test", new object[] {
                        devCode,
                        mobile,
                        verifyMsg});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4Test(string devCode, string mobile, string verifyMsg, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4Test", new object[] {
                        devCode,
                        mobile,
                        verifyMsg}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4Test(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4TestAsync(string devCode, string mobile, string verifyMsg) {
            this.SendShortMessage4TestAsync(devCode, mobile, verifyMsg, null);
        }
        
        public void SendShortMessage4TestAsync(string devCode, string mobile, string verifyMsg, object userState) {
            if ((this.SendShortMessage4TestOperationCompleted == null)) {
                this.SendShortMessage4TestOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4TestOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4Test", new object[] {
                        devCode,
                        mobile,
                        verifyMsg}, this.SendShortMessage4TestOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4TestOperationCompleted(object arg) {
            if ((this.SendShortMessage4TestCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4TestCompleted(this, new SendShortMessage4TestCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4HYJF_IC", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4HYJF_IC(string devCode, string mobile, string verifyMessage) {
            object[] results = this.Invoke("SendShortMessage4HYJF_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4HYJF_IC(string devCode, string mobile, string verifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4HYJF_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4HYJF_IC(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4HYJF_ICAsync(string devCode, string mobile, string verifyMessage) {
            this.SendShortMessage4HYJF_ICAsync(devCode, mobile, verifyMessage, null);
        }
        
        public void SendShortMessage4HYJF_ICAsync(string devCode, string mobile, string verifyMessage, object userState) {
            if ((this.SendShortMessage4HYJF_ICOperationCompleted == null)) {
                this.SendShortMessage4HYJF_ICOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4HYJF_ICOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4HYJF_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, this.SendShortMessage4HYJF_ICOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4HYJF_ICOperationCompleted(object arg) {
            if ((this.SendShortMessage4HYJF_ICCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4HYJF_ICCompleted(this, new SendShortMessage4HYJF_ICCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4HYJF_TX", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4HYJF_TX(string devCode, string mobile, string returnMessage) {
            object[] results = this.Invoke("SendShortMessage4HYJF_TX", new object[] {
                        devCode,
                        mobile,
                        returnMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4HYJF_TX(string devCode, string mobile, string returnMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4HYJF_TX", new object[] {
                        devCode,
                        mobile,
                        returnMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4HYJF_TX(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4HYJF_TXAsync(string devCode, string mobile, string returnMessage) {
            this.SendShortMessage4HYJF_TXAsync(devCode, mobile, returnMessage, null);
        }
        
        public void SendShortMessage4HYJF_TXAsync(string devCode, string mobile, string returnMessage, object userState) {
            if ((this.SendShortMessage4HYJF_TXOperationCompleted == null)) {
                this.SendShortMessage4HYJF_TXOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4HYJF_TXOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4HYJF_TX", new object[] {
                        devCode,
                        mobile,
                        returnMessage}, this.SendShortMessage4HYJF_TXOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4HYJF_TXOperationCompleted(object arg) {
            if ((this.SendShortMessage4HYJF_TXCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4HYJF_TXCompleted(this, new SendShortMessage4HYJF_TXCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4YYJD_IC", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4YYJD_IC(string devCode, string mobile, string verifyMessage) {
            object[] results = this.Invoke("SendShortMessage4YYJD_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4YYJD_IC(string devCode, string mobile, string verifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4YYJD_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4YYJD_IC(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4YYJD_ICAsync(string devCode, string mobile, string verifyMessage) {
            this.SendShortMessage4YYJD_ICAsync(devCode, mobile, verifyMessage, null);
        }
        
        public void SendShortMessage4YYJD_ICAsync(string devCode, string mobile, string verifyMessage, object userState) {
            if ((this.SendShortMessage4YYJD_ICOperationCompleted == null)) {
                this.SendShortMessage4YYJD_ICOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4YYJD_ICOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4YYJD_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, this.SendShortMessage4YYJD_ICOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4YYJD_ICOperationCompleted(object arg) {
            if ((this.SendShortMessage4YYJD_ICCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4YYJD_ICCompleted(this, new SendShortMessage4YYJD_ICCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4HYG_IC", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4HYG_IC(string devCode, string mobile, string verifyMessage) {
            object[] results = this.Invoke("SendShortMessage4HYG_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4HYG_IC(string devCode, string mobile, string verifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4HYG_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4HYG_IC(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4HYG_ICAsync(string devCode, string mobile, string verifyMessage) {
            this.SendShortMessage4HYG_ICAsync(devCode, mobile, verifyMessage, null);
        }
        
        public void SendShortMessage4HYG_ICAsync(string devCode, string mobile, string verifyMessage, object userState) {
            if ((this.SendShortMessage4HYG_ICOperationCompleted == null)) {
                this.SendShortMessage4HYG_ICOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4HYG_ICOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4HYG_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, this.SendShortMessage4HYG_ICOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4HYG_ICOperationCompleted(object arg) {
            if ((this.SendShortMessage4HYG_ICCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4HYG_ICCompleted(this, new SendShortMessage4HYG_ICCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4ZPT_IC", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4ZPT_IC(string devCode, string mobile, string verifyMessage) {
            object[] results = this.Invoke("SendShortMessage4ZPT_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4ZPT_IC(string devCode, string mobile, string verifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4ZPT_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4ZPT_IC(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4ZPT_ICAsync(string devCode, string mobile, string verifyMessage) {
            this.SendShortMessage4ZPT_ICAsync(devCode, mobile, verifyMessage, null);
        }
        
        public void SendShortMessage4ZPT_ICAsync(string devCode, string mobile, string verifyMessage, object userState) {
            if ((this.SendShortMessage4ZPT_ICOperationCompleted == null)) {
                this.SendShortMessage4ZPT_ICOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4ZPT_ICOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4ZPT_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, this.SendShortMessage4ZPT_ICOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4ZPT_ICOperationCompleted(object arg) {
            if ((this.SendShortMessage4ZPT_ICCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4ZPT_ICCompleted(this, new SendShortMessage4ZPT_ICCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4UX_IC", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4UX_IC(string devCode, string mobile, string verifyMessage) {
            object[] results = this.Invoke("SendShortMessage4UX_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4UX_IC(string devCode, string mobile, string verifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4UX_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4UX_IC(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4UX_ICAsync(string devCode, string mobile, string verifyMessage) {
            this.SendShortMessage4UX_ICAsync(devCode, mobile, verifyMessage, null);
        }
        
        public void SendShortMessage4UX_ICAsync(string devCode, string mobile, string verifyMessage, object userState) {
            if ((this.SendShortMessage4UX_ICOperationCompleted == null)) {
                this.SendShortMessage4UX_ICOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4UX_ICOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4UX_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, this.SendShortMessage4UX_ICOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4UX_ICOperationCompleted(object arg) {
            if ((this.SendShortMessage4UX_ICCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4UX_ICCompleted(this, new SendShortMessage4UX_ICCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage_VervifyCode", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage_VervifyCode(string devCode, string mobile, string returnVerifyValue) {
            object[] results = this.Invoke("SendShortMessage_VervifyCode", new object[] {
                        devCode,
                        mobile,
                        returnVerifyValue});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage_VervifyCode(string devCode, string mobile, string returnVerifyValue, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage_VervifyCode", new object[] {
                        devCode,
                        mobile,
                        returnVerifyValue}, callback, asyncState);
        }
        
        public bool EndSendShortMessage_VervifyCode(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage_VervifyCodeAsync(string devCode, string mobile, string returnVerifyValue) {
            this.SendShortMessage_VervifyCodeAsync(devCode, mobile, returnVerifyValue, null);
        }
        
        public void SendShortMessage_VervifyCodeAsync(string devCode, string mobile, string returnVerifyValue, object userState) {
            if ((this.SendShortMessage_VervifyCodeOperationCompleted == null)) {
                this.SendShortMessage_VervifyCodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage_VervifyCodeOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage_VervifyCode", new object[] {
                        devCode,
                        mobile,
                        returnVerifyValue}, this.SendShortMessage_VervifyCodeOperationCompleted, userState);
        }
        
        private void OnSendShortMessage_VervifyCodeOperationCompleted(object arg) {
            if ((this.SendShortMessage_VervifyCodeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage_VervifyCodeCompleted(this, new SendShortMessage_VervifyCodeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4DWVerify", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4DWVerify(string devCode, string mobile, string returnVerifyMessage) {
            object[] results = this.Invoke("SendShortMessage4DWVerify", new object[] {
                        devCode,
                        mobile,
                        returnVerifyMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4DWVerify(string devCode, string mobile, string returnVerifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4DWVerify", new object[] {
                        devCode,
                        mobile,
                        returnVerifyMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4DWVerify(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4DWVerifyAsync(string devCode, string mobile, string returnVerifyMessage) {
            this.SendShortMessage4DWVerifyAsync(devCode, mobile, returnVerifyMessage, null);
        }
        
        public void SendShortMessage4DWVerifyAsync(string devCode, string mobile, string returnVerifyMessage, object userState) {
            if ((this.SendShortMessage4DWVerifyOperationCompleted == null)) {
                this.SendShortMessage4DWVerifyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4DWVerifyOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4DWVerify", new object[] {
                        devCode,
                        mobile,
                        returnVerifyMessage}, this.SendShortMessage4DWVerifyOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4DWVerifyOperationCompleted(object arg) {
            if ((this.SendShortMessage4DWVerifyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4DWVerifyCompleted(this, new SendShortMessage4DWVerifyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4YX", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4YX(string devCode, string mobile, string returnMessage) {
            object[] results = this.Invoke("SendShortMessage4YX", new object[] {
                        devCode,
                        mobile,
                        returnMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4YX(string devCode, string mobile, string returnMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4YX", new object[] {
                        devCode,
                        mobile,
                        returnMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4YX(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4YXAsync(string devCode, string mobile, string returnMessage) {
            this.SendShortMessage4YXAsync(devCode, mobile, returnMessage, null);
        }
        
        public void SendShortMessage4YXAsync(string devCode, string mobile, string returnMessage, object userState) {
            if ((this.SendShortMessage4YXOperationCompleted == null)) {
                this.SendShortMessage4YXOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4YXOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4YX", new object[] {
                        devCode,
                        mobile,
                        returnMessage}, this.SendShortMessage4YXOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4YXOperationCompleted(object arg) {
            if ((this.SendShortMessage4YXCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4YXCompleted(this, new SendShortMessage4YXCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4HR", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4HR(string devCode, string mobile, string returnMessage) {
            object[] results = this.Invoke("SendShortMessage4HR", new object[] {
                        devCode,
                        mobile,
                        returnMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4HR(string devCode, string mobile, string returnMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4HR", new object[] {
                        devCode,
                        mobile,
                        returnMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4HR(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4HRAsync(string devCode, string mobile, string returnMessage) {
            this.SendShortMessage4HRAsync(devCode, mobile, returnMessage, null);
        }
        
        public void SendShortMessage4HRAsync(string devCode, string mobile, string returnMessage, object userState) {
            if ((this.SendShortMessage4HROperationCompleted == null)) {
                this.SendShortMessage4HROperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4HROperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4HR", new object[] {
                        devCode,
                        mobile,
                        returnMessage}, this.SendShortMessage4HROperationCompleted, userState);
        }
        
        private void OnSendShortMessage4HROperationCompleted(object arg) {
            if ((this.SendShortMessage4HRCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4HRCompleted(this, new SendShortMessage4HRCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4verify", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4verify(string devCode, string mobile, string returnVerifyMessage) {
            object[] results = this.Invoke("SendShortMessage4verify", new object[] {
                        devCode,
                        mobile,
                        returnVerifyMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4verify(string devCode, string mobile, string returnVerifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4verify", new object[] {
                        devCode,
                        mobile,
                        returnVerifyMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4verify(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4verifyAsync(string devCode, string mobile, string returnVerifyMessage) {
            this.SendShortMessage4verifyAsync(devCode, mobile, returnVerifyMessage, null);
        }
        
        public void SendShortMessage4verifyAsync(string devCode, string mobile, string returnVerifyMessage, object userState) {
            if ((this.SendShortMessage4verifyOperationCompleted == null)) {
                this.SendShortMessage4verifyOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4verifyOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4verify", new object[] {
                        devCode,
                        mobile,
                        returnVerifyMessage}, this.SendShortMessage4verifyOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4verifyOperationCompleted(object arg) {
            if ((this.SendShortMessage4verifyCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4verifyCompleted(this, new SendShortMessage4verifyCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4verify_hd", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4verify_hd(string devCode, string mobile, string returnVerifyMessage) {
            object[] results = this.Invoke("SendShortMessage4verify_hd", new object[] {
                        devCode,
                        mobile,
                        returnVerifyMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4verify_hd(string devCode, string mobile, string returnVerifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4verify_hd", new object[] {
                        devCode,
                        mobile,
                        returnVerifyMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4verify_hd(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4verify_hdAsync(string devCode, string mobile, string returnVerifyMessage) {
            this.SendShortMessage4verify_hdAsync(devCode, mobile, returnVerifyMessage, null);
        }
        
        public void SendShortMessage4verify_hdAsync(string devCode, string mobile, string returnVerifyMessage, object userState) {
            if ((this.SendShortMessage4verify_hdOperationCompleted == null)) {
                this.SendShortMessage4verify_hdOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4verify_hdOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4verify_hd", new object[] {
                        devCode,
                        mobile,
                        returnVerifyMessage}, this.SendShortMessage4verify_hdOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4verify_hdOperationCompleted(object arg) {
            if ((this.SendShortMessage4verify_hdCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4verify_hdCompleted(this, new SendShortMessage4verify_hdCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/CheckVerifyCode", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool CheckVerifyCode(string mobile, string randomNum) {
            object[] results = this.Invoke("CheckVerifyCode", new object[] {
                        mobile,
                        randomNum});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginCheckVerifyCode(string mobile, string randomNum, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("CheckVerifyCode", new object[] {
                        mobile,
                        randomNum}, callback, asyncState);
        }
        
        public bool EndCheckVerifyCode(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void CheckVerifyCodeAsync(string mobile, string randomNum) {
            this.CheckVerifyCodeAsync(mobile, randomNum, null);
        }
        
        public void CheckVerifyCodeAsync(string mobile, string randomNum, object userState) {
            if ((this.CheckVerifyCodeOperationCompleted == null)) {
                this.CheckVerifyCodeOperationCompleted = new System.Threading.SendOrPostCallback(this.OnCheckVerifyCodeOperationCompleted);
            }
            this.InvokeAsync("CheckVerifyCode", new object[] {
                        mobile,
                        randomNum}, this.CheckVerifyCodeOperationCompleted, userState);
        }
        
        private void OnCheckVerifyCodeOperationCompleted(object arg) {
            if ((this.CheckVerifyCodeCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.CheckVerifyCodeCompleted(this, new CheckVerifyCodeCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage_Mass", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage_Mass(string devCode, string mobiles, string sendMsg) {
            object[] results = this.Invoke("SendShortMessage_Mass", new object[] {
                        devCode,
                        mobiles,
                        sendMsg});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage_Mass(string devCode, string mobiles, string sendMsg, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage_Mass", new object[] {
                        devCode,
                        mobiles,
                        sendMsg}, callback, asyncState);
        }
        
        public bool EndSendShortMessage_Mass(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage_MassAsync(string devCode, string mobiles, string sendMsg) {
            this.SendShortMessage_MassAsync(devCode, mobiles, sendMsg, null);
        }
        
        public void SendShortMessage_MassAsync(string devCode, string mobiles, string sendMsg, object userState) {
            if ((this.SendShortMessage_MassOperationCompleted == null)) {
                this.SendShortMessage_MassOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage_MassOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage_Mass", new object[] {
                        devCode,
                        mobiles,
                        sendMsg}, this.SendShortMessage_MassOperationCompleted, userState);
        }
        
        private void OnSendShortMessage_MassOperationCompleted(object arg) {
            if ((this.SendShortMessage_MassCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage_MassCompleted(this, new SendShortMessage_MassCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4verify_New", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4verify_New(string devCode, string mobile, string returnVerifyMessage) {
            object[] results = this.Invoke("SendShortMessage4verify_New", new object[] {
                        devCode,
                        mobile,
                        returnVerifyMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4verify_New(string devCode, string mobile, string returnVerifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4verify_New", new object[] {
                        devCode,
                        mobile,
                        returnVerifyMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4verify_New(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4verify_NewAsync(string devCode, string mobile, string returnVerifyMessage) {
            this.SendShortMessage4verify_NewAsync(devCode, mobile, returnVerifyMessage, null);
        }
        
        public void SendShortMessage4verify_NewAsync(string devCode, string mobile, string returnVerifyMessage, object userState) {
            if ((this.SendShortMessage4verify_NewOperationCompleted == null)) {
                this.SendShortMessage4verify_NewOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4verify_NewOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4verify_New", new object[] {
                        devCode,
                        mobile,
                        returnVerifyMessage}, this.SendShortMessage4verify_NewOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4verify_NewOperationCompleted(object arg) {
            if ((this.SendShortMessage4verify_NewCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4verify_NewCompleted(this, new SendShortMessage4verify_NewCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4DSYX", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4DSYX(string devCode, string mobile, string returnMessage) {
            object[] results = this.Invoke("SendShortMessage4DSYX", new object[] {
                        devCode,
                        mobile,
                        returnMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4DSYX(string devCode, string mobile, string returnMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4DSYX", new object[] {
                        devCode,
                        mobile,
                        returnMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4DSYX(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4DSYXAsync(string devCode, string mobile, string returnMessage) {
            this.SendShortMessage4DSYXAsync(devCode, mobile, returnMessage, null);
        }
        
        public void SendShortMessage4DSYXAsync(string devCode, string mobile, string returnMessage, object userState) {
            if ((this.SendShortMessage4DSYXOperationCompleted == null)) {
                this.SendShortMessage4DSYXOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4DSYXOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4DSYX", new object[] {
                        devCode,
                        mobile,
                        returnMessage}, this.SendShortMessage4DSYXOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4DSYXOperationCompleted(object arg) {
            if ((this.SendShortMessage4DSYXCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4DSYXCompleted(this, new SendShortMessage4DSYXCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4BXFYTX", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4BXFYTX(string devCode, string mobile, string returnMessage) {
            object[] results = this.Invoke("SendShortMessage4BXFYTX", new object[] {
                        devCode,
                        mobile,
                        returnMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4BXFYTX(string devCode, string mobile, string returnMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4BXFYTX", new object[] {
                        devCode,
                        mobile,
                        returnMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4BXFYTX(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4BXFYTXAsync(string devCode, string mobile, string returnMessage) {
            this.SendShortMessage4BXFYTXAsync(devCode, mobile, returnMessage, null);
        }
        
        public void SendShortMessage4BXFYTXAsync(string devCode, string mobile, string returnMessage, object userState) {
            if ((this.SendShortMessage4BXFYTXOperationCompleted == null)) {
                this.SendShortMessage4BXFYTXOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4BXFYTXOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4BXFYTX", new object[] {
                        devCode,
                        mobile,
                        returnMessage}, this.SendShortMessage4BXFYTXOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4BXFYTXOperationCompleted(object arg) {
            if ((this.SendShortMessage4BXFYTXCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4BXFYTXCompleted(this, new SendShortMessage4BXFYTXCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4BirthdayTX", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4BirthdayTX(string devCode, string mobile, string returnMessage) {
            object[] results = this.Invoke("SendShortMessage4BirthdayTX", new object[] {
                        devCode,
                        mobile,
                        returnMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4BirthdayTX(string devCode, string mobile, string returnMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4BirthdayTX", new object[] {
                        devCode,
                        mobile,
                        returnMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4BirthdayTX(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4BirthdayTXAsync(string devCode, string mobile, string returnMessage) {
            this.SendShortMessage4BirthdayTXAsync(devCode, mobile, returnMessage, null);
        }
        
        public void SendShortMessage4BirthdayTXAsync(string devCode, string mobile, string returnMessage, object userState) {
            if ((this.SendShortMessage4BirthdayTXOperationCompleted == null)) {
                this.SendShortMessage4BirthdayTXOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4BirthdayTXOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4BirthdayTX", new object[] {
                        devCode,
                        mobile,
                        returnMessage}, this.SendShortMessage4BirthdayTXOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4BirthdayTXOperationCompleted(object arg) {
            if ((this.SendShortMessage4BirthdayTXCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4BirthdayTXCompleted(this, new SendShortMessage4BirthdayTXCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4HYSQ_IC", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4HYSQ_IC(string devCode, string mobile, string verifyMessage) {
            object[] results = this.Invoke("SendShortMessage4HYSQ_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4HYSQ_IC(string devCode, string mobile, string verifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4HYSQ_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4HYSQ_IC(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4HYSQ_ICAsync(string devCode, string mobile, string verifyMessage) {
            this.SendShortMessage4HYSQ_ICAsync(devCode, mobile, verifyMessage, null);
        }
        
        public void SendShortMessage4HYSQ_ICAsync(string devCode, string mobile, string verifyMessage, object userState) {
            if ((this.SendShortMessage4HYSQ_ICOperationCompleted == null)) {
                this.SendShortMessage4HYSQ_ICOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4HYSQ_ICOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4HYSQ_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, this.SendShortMessage4HYSQ_ICOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4HYSQ_ICOperationCompleted(object arg) {
            if ((this.SendShortMessage4HYSQ_ICCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4HYSQ_ICCompleted(this, new SendShortMessage4HYSQ_ICCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4HYWL_IC", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4HYWL_IC(string devCode, string mobile, string verifyMessage) {
            object[] results = this.Invoke("SendShortMessage4HYWL_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4HYWL_IC(string devCode, string mobile, string verifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4HYWL_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4HYWL_IC(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4HYWL_ICAsync(string devCode, string mobile, string verifyMessage) {
            this.SendShortMessage4HYWL_ICAsync(devCode, mobile, verifyMessage, null);
        }
        
        public void SendShortMessage4HYWL_ICAsync(string devCode, string mobile, string verifyMessage, object userState) {
            if ((this.SendShortMessage4HYWL_ICOperationCompleted == null)) {
                this.SendShortMessage4HYWL_ICOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4HYWL_ICOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4HYWL_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, this.SendShortMessage4HYWL_ICOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4HYWL_ICOperationCompleted(object arg) {
            if ((this.SendShortMessage4HYWL_ICCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4HYWL_ICCompleted(this, new SendShortMessage4HYWL_ICCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4HYCW_IC", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4HYCW_IC(string devCode, string mobile, string verifyMessage) {
            object[] results = this.Invoke("SendShortMessage4HYCW_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4HYCW_IC(string devCode, string mobile, string verifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4HYCW_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4HYCW_IC(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4HYCW_ICAsync(string devCode, string mobile, string verifyMessage) {
            this.SendShortMessage4HYCW_ICAsync(devCode, mobile, verifyMessage, null);
        }
        
        public void SendShortMessage4HYCW_ICAsync(string devCode, string mobile, string verifyMessage, object userState) {
            if ((this.SendShortMessage4HYCW_ICOperationCompleted == null)) {
                this.SendShortMessage4HYCW_ICOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4HYCW_ICOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4HYCW_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, this.SendShortMessage4HYCW_ICOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4HYCW_ICOperationCompleted(object arg) {
            if ((this.SendShortMessage4HYCW_ICCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4HYCW_ICCompleted(this, new SendShortMessage4HYCW_ICCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4HYYY_IC", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4HYYY_IC(string devCode, string mobile, string verifyMessage) {
            object[] results = this.Invoke("SendShortMessage4HYYY_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4HYYY_IC(string devCode, string mobile, string verifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4HYYY_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4HYYY_IC(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4HYYY_ICAsync(string devCode, string mobile, string verifyMessage) {
            this.SendShortMessage4HYYY_ICAsync(devCode, mobile, verifyMessage, null);
        }
        
        public void SendShortMessage4HYYY_ICAsync(string devCode, string mobile, string verifyMessage, object userState) {
            if ((this.SendShortMessage4HYYY_ICOperationCompleted == null)) {
                this.SendShortMessage4HYYY_ICOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4HYYY_ICOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4HYYY_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, this.SendShortMessage4HYYY_ICOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4HYYY_ICOperationCompleted(object arg) {
            if ((this.SendShortMessage4HYYY_ICCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4HYYY_ICCompleted(this, new SendShortMessage4HYYY_ICCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4Lottery_IC2", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public bool SendShortMessage4Lottery_IC2(string devCode, string mobile, string verifyMessage) {
            object[] results = this.Invoke("SendShortMessage4Lottery_IC2", new object[] {
                        devCode,
                        mobile,
                        verifyMessage});
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4Lottery_IC2(string devCode, string mobile, string verifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4Lottery_IC2", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, callback, asyncState);
        }
        
        public bool EndSendShortMessage4Lottery_IC2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        public void SendShortMessage4Lottery_IC2Async(string devCode, string mobile, string verifyMessage) {
            this.SendShortMessage4Lottery_IC2Async(devCode, mobile, verifyMessage, null);
        }
        
        public void SendShortMessage4Lottery_IC2Async(string devCode, string mobile, string verifyMessage, object userState) {
            if ((this.SendShortMessage4Lottery_IC2OperationCompleted == null)) {
                this.SendShortMessage4Lottery_IC2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4Lottery_IC2OperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4Lottery_IC2", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, this.SendShortMessage4Lottery_IC2OperationCompleted, userState);
        }
        
        private void OnSendShortMessage4Lottery_IC2OperationCompleted(object arg) {
            if ((this.SendShortMessage4Lottery_IC2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4Lottery_IC2Completed(this, new SendShortMessage4Lottery_IC2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4HYTEST_IC", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SendShortMessage4HYTEST_IC(string devCode, string mobile, string verifyMessage) {
            object[] results = this.Invoke("SendShortMessage4HYTEST_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4HYTEST_IC(string devCode, string mobile, string verifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4HYTEST_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, callback, asyncState);
        }
        
        public string EndSendShortMessage4HYTEST_IC(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void SendShortMessage4HYTEST_ICAsync(string devCode, string mobile, string verifyMessage) {
            this.SendShortMessage4HYTEST_ICAsync(devCode, mobile, verifyMessage, null);
        }
        
        public void SendShortMessage4HYTEST_ICAsync(string devCode, string mobile, string verifyMessage, object userState) {
            if ((this.SendShortMessage4HYTEST_ICOperationCompleted == null)) {
                this.SendShortMessage4HYTEST_ICOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4HYTEST_ICOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4HYTEST_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, this.SendShortMessage4HYTEST_ICOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4HYTEST_ICOperationCompleted(object arg) {
            if ((this.SendShortMessage4HYTEST_ICCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4HYTEST_ICCompleted(this, new SendShortMessage4HYTEST_ICCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4HYDrareTix_IC", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SendShortMessage4HYDrareTix_IC(string devCode, string mobile, string verifyMessage) {
            object[] results = this.Invoke("SendShortMessage4HYDrareTix_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4HYDrareTix_IC(string devCode, string mobile, string verifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4HYDrareTix_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, callback, asyncState);
        }
        
        public string EndSendShortMessage4HYDrareTix_IC(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void SendShortMessage4HYDrareTix_ICAsync(string devCode, string mobile, string verifyMessage) {
            this.SendShortMessage4HYDrareTix_ICAsync(devCode, mobile, verifyMessage, null);
        }
        
        public void SendShortMessage4HYDrareTix_ICAsync(string devCode, string mobile, string verifyMessage, object userState) {
            if ((this.SendShortMessage4HYDrareTix_ICOperationCompleted == null)) {
                this.SendShortMessage4HYDrareTix_ICOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4HYDrareTix_ICOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4HYDrareTix_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, this.SendShortMessage4HYDrareTix_ICOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4HYDrareTix_ICOperationCompleted(object arg) {
            if ((this.SendShortMessage4HYDrareTix_ICCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4HYDrareTix_ICCompleted(this, new SendShortMessage4HYDrareTix_ICCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4YLZF_IC", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SendShortMessage4YLZF_IC(string devCode, string mobile, string verifyMessage) {
            object[] results = this.Invoke("SendShortMessage4YLZF_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4YLZF_IC(string devCode, string mobile, string verifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4YLZF_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, callback, asyncState);
        }
        
        public string EndSendShortMessage4YLZF_IC(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void SendShortMessage4YLZF_ICAsync(string devCode, string mobile, string verifyMessage) {
            this.SendShortMessage4YLZF_ICAsync(devCode, mobile, verifyMessage, null);
        }
        
        public void SendShortMessage4YLZF_ICAsync(string devCode, string mobile, string verifyMessage, object userState) {
            if ((this.SendShortMessage4YLZF_ICOperationCompleted == null)) {
                this.SendShortMessage4YLZF_ICOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4YLZF_ICOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4YLZF_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, this.SendShortMessage4YLZF_ICOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4YLZF_ICOperationCompleted(object arg) {
            if ((this.SendShortMessage4YLZF_ICCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4YLZF_ICCompleted(this, new SendShortMessage4YLZF_ICCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4HYSH_IC", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SendShortMessage4HYSH_IC(string devCode, string mobile, string verifyMessage) {
            object[] results = this.Invoke("SendShortMessage4HYSH_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4HYSH_IC(string devCode, string mobile, string verifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4HYSH_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, callback, asyncState);
        }
        
        public string EndSendShortMessage4HYSH_IC(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void SendShortMessage4HYSH_ICAsync(string devCode, string mobile, string verifyMessage) {
            this.SendShortMessage4HYSH_ICAsync(devCode, mobile, verifyMessage, null);
        }
        
        public void SendShortMessage4HYSH_ICAsync(string devCode, string mobile, string verifyMessage, object userState) {
            if ((this.SendShortMessage4HYSH_ICOperationCompleted == null)) {
                this.SendShortMessage4HYSH_ICOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4HYSH_ICOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4HYSH_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, this.SendShortMessage4HYSH_ICOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4HYSH_ICOperationCompleted(object arg) {
            if ((this.SendShortMessage4HYSH_ICCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4HYSH_ICCompleted(this, new SendShortMessage4HYSH_ICCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4Lottery_IC", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SendShortMessage4Lottery_IC(string devCode, string mobile, string verifyMessage) {
            object[] results = this.Invoke("SendShortMessage4Lottery_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4Lottery_IC(string devCode, string mobile, string verifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4Lottery_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, callback, asyncState);
        }
        
        public string EndSendShortMessage4Lottery_IC(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void SendShortMessage4Lottery_ICAsync(string devCode, string mobile, string verifyMessage) {
            this.SendShortMessage4Lottery_ICAsync(devCode, mobile, verifyMessage, null);
        }
        
        public void SendShortMessage4Lottery_ICAsync(string devCode, string mobile, string verifyMessage, object userState) {
            if ((this.SendShortMessage4Lottery_ICOperationCompleted == null)) {
                this.SendShortMessage4Lottery_ICOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4Lottery_ICOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4Lottery_IC", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, this.SendShortMessage4Lottery_ICOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4Lottery_ICOperationCompleted(object arg) {
            if ((this.SendShortMessage4Lottery_ICCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4Lottery_ICCompleted(this, new SendShortMessage4Lottery_ICCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4HYJF_IC2", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SendShortMessage4HYJF_IC2(string devCode, string mobile, string verifyMessage) {
            object[] results = this.Invoke("SendShortMessage4HYJF_IC2", new object[] {
                        devCode,
                        mobile,
                        verifyMessage});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4HYJF_IC2(string devCode, string mobile, string verifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4HYJF_IC2", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, callback, asyncState);
        }
        
        public string EndSendShortMessage4HYJF_IC2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void SendShortMessage4HYJF_IC2Async(string devCode, string mobile, string verifyMessage) {
            this.SendShortMessage4HYJF_IC2Async(devCode, mobile, verifyMessage, null);
        }
        
        public void SendShortMessage4HYJF_IC2Async(string devCode, string mobile, string verifyMessage, object userState) {
            if ((this.SendShortMessage4HYJF_IC2OperationCompleted == null)) {
                this.SendShortMessage4HYJF_IC2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4HYJF_IC2OperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4HYJF_IC2", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, this.SendShortMessage4HYJF_IC2OperationCompleted, userState);
        }
        
        private void OnSendShortMessage4HYJF_IC2OperationCompleted(object arg) {
            if ((this.SendShortMessage4HYJF_IC2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4HYJF_IC2Completed(this, new SendShortMessage4HYJF_IC2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4HYJF_TX2", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SendShortMessage4HYJF_TX2(string devCode, string mobile, string verifyMessage) {
            object[] results = this.Invoke("SendShortMessage4HYJF_TX2", new object[] {
                        devCode,
                        mobile,
                        verifyMessage});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4HYJF_TX2(string devCode, string mobile, string verifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4HYJF_TX2", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, callback, asyncState);
        }
        
        public string EndSendShortMessage4HYJF_TX2(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void SendShortMessage4HYJF_TX2Async(string devCode, string mobile, string verifyMessage) {
            this.SendShortMessage4HYJF_TX2Async(devCode, mobile, verifyMessage, null);
        }
        
        public void SendShortMessage4HYJF_TX2Async(string devCode, string mobile, string verifyMessage, object userState) {
            if ((this.SendShortMessage4HYJF_TX2OperationCompleted == null)) {
                this.SendShortMessage4HYJF_TX2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4HYJF_TX2OperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4HYJF_TX2", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, this.SendShortMessage4HYJF_TX2OperationCompleted, userState);
        }
        
        private void OnSendShortMessage4HYJF_TX2OperationCompleted(object arg) {
            if ((this.SendShortMessage4HYJF_TX2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4HYJF_TX2Completed(this, new SendShortMessage4HYJF_TX2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://sms.gateway.example:8200/WebServices/SendShortMessage4HYYYC_CY", RequestNamespace = "http://sms.gateway.example:8200/WebServices", ResponseNamespace = "http://sms.gateway.example:8200/WebServices", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SendShortMessage4HYYYC_CY(string devCode, string mobile, string verifyMessage) {
            object[] results = this.Invoke("SendShortMessage4HYYYC_CY", new object[] {
                        devCode,
                        mobile,
                        verifyMessage});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginSendShortMessage4HYYYC_CY(string devCode, string mobile, string verifyMessage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendShortMessage4HYYYC_CY", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, callback, asyncState);
        }
        
        public string EndSendShortMessage4HYYYC_CY(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        public void SendShortMessage4HYYYC_CYAsync(string devCode, string mobile, string verifyMessage) {
            this.SendShortMessage4HYYYC_CYAsync(devCode, mobile, verifyMessage, null);
        }
        
        public void SendShortMessage4HYYYC_CYAsync(string devCode, string mobile, string verifyMessage, object userState) {
            if ((this.SendShortMessage4HYYYC_CYOperationCompleted == null)) {
                this.SendShortMessage4HYYYC_CYOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendShortMessage4HYYYC_CYOperationCompleted);
            }
            this.InvokeAsync("SendShortMessage4HYYYC_CY", new object[] {
                        devCode,
                        mobile,
                        verifyMessage}, this.SendShortMessage4HYYYC_CYOperationCompleted, userState);
        }
        
        private void OnSendShortMessage4HYYYC_CYOperationCompleted(object arg) {
            if ((this.SendShortMessage4HYYYC_CYCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendShortMessage4HYYYC_CYCompleted(this, new SendShortMessage4HYYYC_CYCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4TestCompletedEventHandler(object sender, SendShortMessage4TestCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4TestCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4TestCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4HYJF_ICCompletedEventHandler(object sender, SendShortMessage4HYJF_ICCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4HYJF_ICCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4HYJF_ICCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4HYJF_TXCompletedEventHandler(object sender, SendShortMessage4HYJF_TXCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4HYJF_TXCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4HYJF_TXCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4YYJD_ICCompletedEventHandler(object sender, SendShortMessage4YYJD_ICCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4YYJD_ICCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4YYJD_ICCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4HYG_ICCompletedEventHandler(object sender, SendShortMessage4HYG_ICCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4HYG_ICCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4HYG_ICCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4ZPT_ICCompletedEventHandler(object sender, SendShortMessage4ZPT_ICCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4ZPT_ICCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4ZPT_ICCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4UX_ICCompletedEventHandler(object sender, SendShortMessage4UX_ICCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4UX_ICCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4UX_ICCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage_VervifyCodeCompletedEventHandler(object sender, SendShortMessage_VervifyCodeCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage_VervifyCodeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage_VervifyCodeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4DWVerifyCompletedEventHandler(object sender, SendShortMessage4DWVerifyCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4DWVerifyCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4DWVerifyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4YXCompletedEventHandler(object sender, SendShortMessage4YXCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4YXCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4YXCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4HRCompletedEventHandler(object sender, SendShortMessage4HRCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4HRCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4HRCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4verifyCompletedEventHandler(object sender, SendShortMessage4verifyCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4verifyCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4verifyCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4verify_hdCompletedEventHandler(object sender, SendShortMessage4verify_hdCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4verify_hdCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4verify_hdCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void CheckVerifyCodeCompletedEventHandler(object sender, CheckVerifyCodeCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class CheckVerifyCodeCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal CheckVerifyCodeCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage_MassCompletedEventHandler(object sender, SendShortMessage_MassCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage_MassCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage_MassCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4verify_NewCompletedEventHandler(object sender, SendShortMessage4verify_NewCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4verify_NewCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4verify_NewCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4DSYXCompletedEventHandler(object sender, SendShortMessage4DSYXCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4DSYXCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4DSYXCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4BXFYTXCompletedEventHandler(object sender, SendShortMessage4BXFYTXCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4BXFYTXCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4BXFYTXCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4BirthdayTXCompletedEventHandler(object sender, SendShortMessage4BirthdayTXCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4BirthdayTXCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4BirthdayTXCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4HYSQ_ICCompletedEventHandler(object sender, SendShortMessage4HYSQ_ICCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4HYSQ_ICCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4HYSQ_ICCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4HYWL_ICCompletedEventHandler(object sender, SendShortMessage4HYWL_ICCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4HYWL_ICCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4HYWL_ICCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4HYCW_ICCompletedEventHandler(object sender, SendShortMessage4HYCW_ICCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4HYCW_ICCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4HYCW_ICCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4HYYY_ICCompletedEventHandler(object sender, SendShortMessage4HYYY_ICCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4HYYY_ICCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4HYYY_ICCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4Lottery_IC2CompletedEventHandler(object sender, SendShortMessage4Lottery_IC2CompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4Lottery_IC2CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4Lottery_IC2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public bool Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((bool)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4HYTEST_ICCompletedEventHandler(object sender, SendShortMessage4HYTEST_ICCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4HYTEST_ICCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4HYTEST_ICCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4HYDrareTix_ICCompletedEventHandler(object sender, SendShortMessage4HYDrareTix_ICCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4HYDrareTix_ICCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4HYDrareTix_ICCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4YLZF_ICCompletedEventHandler(object sender, SendShortMessage4YLZF_ICCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4YLZF_ICCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4YLZF_ICCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4HYSH_ICCompletedEventHandler(object sender, SendShortMessage4HYSH_ICCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4HYSH_ICCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4HYSH_ICCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4Lottery_ICCompletedEventHandler(object sender, SendShortMessage4Lottery_ICCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4Lottery_ICCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4Lottery_ICCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4HYJF_IC2CompletedEventHandler(object sender, SendShortMessage4HYJF_IC2CompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4HYJF_IC2CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4HYJF_IC2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4HYJF_TX2CompletedEventHandler(object sender, SendShortMessage4HYJF_TX2CompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4HYJF_TX2CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4HYJF_TX2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    public delegate void SendShortMessage4HYYYC_CYCompletedEventHandler(object sender, SendShortMessage4HYYYC_CYCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.6.1055.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendShortMessage4HYYYC_CYCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal SendShortMessage4HYYYC_CYCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }
        
        public string Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((string)(this.results[0]));
            }
        }
    }
}
