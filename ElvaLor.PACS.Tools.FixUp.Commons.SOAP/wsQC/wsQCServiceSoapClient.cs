namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsQC {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.imaging-vendor.example/wsQC/")]
    public partial class dtoQCJob {
        
        private bool checkOnlyField;
        
        private string jobField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool CheckOnly {
            get {
                return this.checkOnlyField;
            }
            set {
                this.checkOnlyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string Job {
            get {
                return this.jobField;
            }
            set {
                this.jobField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.imaging-vendor.example/wsQC/")]
    public partial class dtoQCJobResultList {
        
        private dtoQCJobResult[] jobResultListField;
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=0)]
        public dtoQCJobResult[] JobResultList {
            get {
                return this.jobResultListField;
            }
            set {
                this.jobResultListField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.imaging-vendor.example/wsQC/")]
    public partial class dtoQCJobResult {
        
        private int statusCodeField;
        
        private string errorTextField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int StatusCode {
            get {
                return this.statusCodeField;
            }
            set {
                this.statusCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string ErrorText {
            get {
                return this.errorTextField;
            }
            set {
                this.errorTextField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.imaging-vendor.example/wsQC/")]
    public partial class dtoQCJobStatusList {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.imaging-vendor.example/wsQC/")]
    public partial class dtoPatient {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    public class wsQCServiceSoapClient : System.ServiceModel.ClientBase<ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsQC.wsQCServiceSoap>, ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsQC.wsQCServiceSoap {
        
        public enum EndpointConfiguration {
            
            wsQCServiceSoap,
            
            wsQCServiceSoap12,
        }
        
        public wsQCServiceSoapClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(wsQCServiceSoapClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public dtoQCJobResultList AddJob(dtoQCJob a_dtoQCJob) {
            return base.Channel.AddJob(a_dtoQCJob);
        }
        
        public System.Threading.Tasks.Task<dtoQCJobResultList> AddJobAsync(dtoQCJob a_dtoQCJob) {
            return base.Channel.AddJobAsync(a_dtoQCJob);
        }
        
        public dtoQCJobStatusList GetJobStatus(int[] JobIDs) {
            return base.Channel.GetJobStatus(JobIDs);
        }
        
        public System.Threading.Tasks.Task<dtoQCJobStatusList> GetJobStatusAsync(int[] JobIDs) {
            return base.Channel.GetJobStatusAsync(JobIDs);
        }
        
        public void SetRISOrderAssignment(int inOrderDbKey, int inValue) {
            base.Channel.SetRISOrderAssignment(inOrderDbKey, inValue);
        }
        
        public System.Threading.Tasks.Task SetRISOrderAssignmentAsync(int inOrderDbKey, int inValue) {
            return base.Channel.SetRISOrderAssignmentAsync(inOrderDbKey, inValue);
        }
        
        public void SetDeleteProtections(string inLoginName, int[] inPatientKeys, bool inDeleteProtection) {
            base.Channel.SetDeleteProtections(inLoginName, inPatientKeys, inDeleteProtection);
        }
        
        public System.Threading.Tasks.Task SetDeleteProtectionsAsync(string inLoginName, int[] inPatientKeys, bool inDeleteProtection) {
            return base.Channel.SetDeleteProtectionsAsync(inLoginName, inPatientKeys, inDeleteProtection);
        }
        
        public bool[] GetDeleteProtections(int[] inPatientKeys) {
            return base.Channel.GetDeleteProtections(inPatientKeys);
        }
        
        public System.Threading.Tasks.Task<bool[]> GetDeleteProtectionsAsync(int[] inPatientKeys) {
            return base.Channel.GetDeleteProtectionsAsync(inPatientKeys);
        }
        
        public void DeleteMappedPatientIDs(dtoPatient patient, dtoPatient[] mappedPatients) {
            base.Channel.DeleteMappedPatientIDs(patient, mappedPatients);
        }
        
        public System.Threading.Tasks.Task DeleteMappedPatientIDsAsync(dtoPatient patient, dtoPatient[] mappedPatients) {
            return base.Channel.DeleteMappedPatientIDsAsync(patient, mappedPatients);
        }
        
        public void AddMappedPatientIDs(dtoPatient[] patients) {
            base.Channel.AddMappedPatientIDs(patients);
        }
        
        public System.Threading.Tasks.Task AddMappedPatientIDsAsync(dtoPatient[] patients) {
            return base.Channel.AddMappedPatientIDsAsync(patients);
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.wsQCServiceSoap)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.wsQCServiceSoap12)) {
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
