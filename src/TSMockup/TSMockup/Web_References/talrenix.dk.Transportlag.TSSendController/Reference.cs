namespace talrenix.dk.Transportlag.TSSendController {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="TSSendControllerSoap", Namespace="http://talrenix.dk.Transportlag.TSSendController/")]
    public partial class TSSendController : System.Web.Services.Protocols.SoapHttpClientProtocol {

        private System.Threading.SendOrPostCallback SendDocumentToEndpointOperationCompleted;

        /// <remarks/>
        public TSSendController() {
            this.Url = "http://localhost/Transportlag/5.0/SP1/TSSendController/TSSendController.asmx";
        }

        /// <remarks/>
        public event SendDocumentToEndpointCompletedEventHandler SendDocumentToEndpointCompleted;

        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://talrenix.dk.Transportlag.TSSendController/SendDocumentToEndpoint", RequestNamespace="http://talrenix.dk.Transportlag.TSSendController/", ResponseNamespace="http://talrenix.dk.Transportlag.TSSendController/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string SendDocumentToEndpoint(System.Xml.XmlNode inputParameter, string TheDocument) {
            object[] results = this.Invoke("SendDocumentToEndpoint", new object[] {
                        inputParameter,
                        TheDocument});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginSendDocumentToEndpoint(System.Xml.XmlNode inputParameter, string TheDocument, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendDocumentToEndpoint", new object[] {
                        inputParameter,
                        TheDocument}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndSendDocumentToEndpoint(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public void SendDocumentToEndpointAsync(System.Xml.XmlNode inputParameter, string TheDocument) {
            this.SendDocumentToEndpointAsync(inputParameter, TheDocument, null);
        }
        
        /// <remarks/>
        public void SendDocumentToEndpointAsync(System.Xml.XmlNode inputParameter, string TheDocument, object userState) {
            if ((this.SendDocumentToEndpointOperationCompleted == null)) {
                this.SendDocumentToEndpointOperationCompleted = new System.Threading.SendOrPostCallback(this.OnSendDocumentToEndpointOperationCompleted);
            }
            this.InvokeAsync("SendDocumentToEndpoint", new object[] {
                        inputParameter,
                        TheDocument}, this.SendDocumentToEndpointOperationCompleted, userState);
        }
        
        private void OnSendDocumentToEndpointOperationCompleted(object arg) {
            if ((this.SendDocumentToEndpointCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.SendDocumentToEndpointCompleted(this, new SendDocumentToEndpointCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public delegate void SendDocumentToEndpointCompletedEventHandler(object sender, SendDocumentToEndpointCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class SendDocumentToEndpointCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        internal SendDocumentToEndpointCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
        }
    }
}
