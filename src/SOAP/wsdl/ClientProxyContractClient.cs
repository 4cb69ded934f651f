/// <remarks/>
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
public class ClientProxyContractClient : System.ServiceModel.ClientBase<IClientProxyContract>, IClientProxyContract {
    
    /// <remarks/>
    public ClientProxyContractClient() {
    }
    
    /// <remarks/>
    public ClientProxyContractClient(string endpointConfigurationName) : 
            base(endpointConfigurationName) {
    }
    
    /// <remarks/>
    public ClientProxyContractClient(string endpointConfigurationName, string remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    /// <remarks/>
    public ClientProxyContractClient(string endpointConfigurationName, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(endpointConfigurationName, remoteAddress) {
    }
    
    /// <remarks/>
    public ClientProxyContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
            base(binding, remoteAddress) {
    }
}
