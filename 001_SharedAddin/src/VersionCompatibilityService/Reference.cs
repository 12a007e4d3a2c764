/*
 * Calls a remote version-check operation over WCF. The public checkVersion(string) packs its
 * argument into a checkVersion request message and passes it through the explicit interface
 * implementation to the channel. It then takes the string array out of the checkVersionResponse.
 * Both message contracts are wrapped, so each body member travels inside an element named after
 * its wrapper. The constructors only pass endpoint configuration, an address or a binding to
 * ClientBase, which builds the channel.
 */
namespace SharedAddin.VersionCompatibilityService {
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="checkVersion", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class checkVersion {
        
        /// <remarks/>
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="mailexpress.caldavel.com", Order=0)]
        [global::System.Xml.Serialization.XmlElementAttribute(Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string arg0;
        
        /// <summary>
        /// A parameterless constructor lets the message formatter create the request before it sets
        /// arg0; arg0 stays null until then.
        /// </summary>
        public checkVersion() {
        }
        
        public checkVersion(string arg0) {
            this.arg0 = arg0;
        }
    }
    
    /// <remarks/>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.ServiceModel.MessageContractAttribute(WrapperName="checkVersionResponse", WrapperNamespace="mailexpress.caldavel.com", IsWrapped=true)]
    public partial class checkVersionResponse {
        
        /// <remarks/>
        [global::System.Xml.Serialization.XmlElementAttribute("return", Form=global::System.Xml.Schema.XmlSchemaForm.Unqualified)]
        [global::System.ServiceModel.MessageBodyMemberAttribute(Namespace="mailexpress.caldavel.com", Order=0)]
        public string[] @return;
        
        public checkVersionResponse() {
        }
        
        public checkVersionResponse(string[] @return) {
            // The @ prefix escapes the C# keyword, so the field can be named return to match its
            // XmlElement name.
            this.@return = @return;
        }
    }
    
    /// <remarks/>
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "3.0.0.0")]
    public partial class VersionCompatibilityServiceClient : global::System.ServiceModel.ClientBase<VersionCompatibilityService>, VersionCompatibilityService {
        /// <remarks/>
        public VersionCompatibilityServiceClient() {
        }
        
        /// <remarks/>
        public VersionCompatibilityServiceClient(string endpointConfigurationName) : 
                base(endpointConfigurationName) {
        }
        
        /// <remarks/>
        public VersionCompatibilityServiceClient(string endpointConfigurationName, string remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public VersionCompatibilityServiceClient(string endpointConfigurationName, global::System.ServiceModel.EndpointAddress remoteAddress) : 
                base(endpointConfigurationName, remoteAddress) {
        }
        
        /// <remarks/>
        public VersionCompatibilityServiceClient(global::System.ServiceModel.Channels.Binding binding, global::System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        /// <summary>
        /// Hidden from normal IntelliSense; callers are expected to use the string-based
        /// checkVersion overload instead.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        checkVersionResponse VersionCompatibilityService.checkVersion(checkVersion request) {
            // Forwards the wrapped request to the channel that ClientBase built from the chosen
            // endpoint or binding.
            return base.Channel.checkVersion(request);
        }
        
        /// <remarks/>
        public string[] checkVersion(string arg0) {
            checkVersion inValue = new checkVersion();
            inValue.arg0 = arg0;
            // The cast is required because the message-based overload is an explicit interface
            // implementation and cannot be called on the class directly.
            checkVersionResponse retVal = ((VersionCompatibilityService)(this)).checkVersion(inValue);
            // Unwraps the response so callers receive only the string array.
            return retVal.@return;
        }
    }
}
