namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsSession {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.imaging-vendor.example/wsClientSession/")]
    public partial class dtoLaunch3DSession {
        
        private string userNameField;
        
        private string clearPasswordField;
        
        private string hostNameField;
        
        private string clientVersionField;
        
        private string languageField;
        
        private int sessionTypeField;
        
        private string iPField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string UserName {
            get {
                return this.userNameField;
            }
            set {
                this.userNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string ClearPassword {
            get {
                return this.clearPasswordField;
            }
            set {
                this.clearPasswordField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string HostName {
            get {
                return this.hostNameField;
            }
            set {
                this.hostNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string ClientVersion {
            get {
                return this.clientVersionField;
            }
            set {
                this.clientVersionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string Language {
            get {
                return this.languageField;
            }
            set {
                this.languageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public int SessionType {
            get {
                return this.sessionTypeField;
            }
            set {
                this.sessionTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public string IP {
            get {
                return this.iPField;
            }
            set {
                this.iPField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.imaging-vendor.example/wsClientSession/")]
    public partial class dtoLaunch3DSessionResult {
        
        private int statusCodeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int StatusCode {
            get {
                return this.statusCodeField;
            }
            set {
                this.statusCodeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.imaging-vendor.example/wsClientSession/")]
    public partial class dtoCheckAdminLogin {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.imaging-vendor.example/wsClientSession/")]
    public partial class dtoUserPassChangeRequest {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.imaging-vendor.example/wsClientSession/")]
    public partial class dtoUserPassChangeResponse {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.imaging-vendor.example/wsClientSession/")]
    public partial class ReportCrashRequest {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.imaging-vendor.example/wsClientSession/")]
    public partial class ReportCrashResponse {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    public class wsSessionServiceSoapClient : System.ServiceModel.ClientBase<ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsSession.wsSessionServiceSoap>, ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsSession.wsSessionServiceSoap {
        
        public enum EndpointConfiguration {
            
            wsSessionServiceSoap,
            
            wsSessionServiceSoap12,
        }
        
        public wsSessionServiceSoapClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(wsSessionServiceSoapClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public dtoLaunch3DSessionResult Launch3DSession(dtoLaunch3DSession a_dtoLaunch3DSession) {
            return base.Channel.Launch3DSession(a_dtoLaunch3DSession);
        }
        
        public System.Threading.Tasks.Task<dtoLaunch3DSessionResult> Launch3DSessionAsync(dtoLaunch3DSession a_dtoLaunch3DSession) {
            return base.Channel.Launch3DSessionAsync(a_dtoLaunch3DSession);
        }
        
        public int CheckAdminLogin(dtoCheckAdminLogin dtoParamsAdminLogin) {
            return base.Channel.CheckAdminLogin(dtoParamsAdminLogin);
        }
        
        public System.Threading.Tasks.Task<int> CheckAdminLoginAsync(dtoCheckAdminLogin dtoParamsAdminLogin) {
            return base.Channel.CheckAdminLoginAsync(dtoParamsAdminLogin);
        }
        
        public dtoUserPassChangeResponse ChangePassword(dtoUserPassChangeRequest a_dtoUserPassChangeRequest) {
            return base.Channel.ChangePassword(a_dtoUserPassChangeRequest);
        }
        
        public System.Threading.Tasks.Task<dtoUserPassChangeResponse> ChangePasswordAsync(dtoUserPassChangeRequest a_dtoUserPassChangeRequest) {
            return base.Channel.ChangePasswordAsync(a_dtoUserPassChangeRequest);
        }
        
        public ReportCrashResponse ReportCrash(ReportCrashRequest request) {
            return base.Channel.ReportCrash(request);
        }
        
        public System.Threading.Tasks.Task<ReportCrashResponse> ReportCrashAsync(ReportCrashRequest request) {
            return base.Channel.ReportCrashAsync(request);
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.wsSessionServiceSoap)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.wsSessionServiceSoap12)) {
                System.ServiceModel.Channels.CustomBinding result = new System.ServiceModel.Channels.CustomBinding();
                System.ServiceModel.Channels.TextMessageEncodingBindingElement textBindingElement = new System.ServiceModel.Channels.TextMessageEncodingBindingElement();
                textBindingElement.MessageVersion = System.ServiceModel.Channels.MessageVersion.CreateVersion(System.ServiceModel.EnvelopeVersion.Soap12, System.ServiceModel.Channels.AddressingVersion.None);
                result.Elements.Add(textBindingElement);
                System.ServiceModel.Channels.HttpTransportBindingElement httpBindingElement = new System.ServiceModel.Channels.HttpTransportBindingElement();
                httpBindingElement.AllowCookies = true;
                httpBindingElement.MaxBufferSize = int.MaxValue;
                httpBindingElement.MaxReceivedMessageSize = 2147483647;
                result.Elements.Add(httpBindingElement);
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
    }
}
