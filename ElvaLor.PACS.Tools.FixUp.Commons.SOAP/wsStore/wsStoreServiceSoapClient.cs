namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsStore {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsStore/")]
    public partial class dtoDeleteEntitiesRequest {
        
        private long[] entityKeysField;
        
        private enEntityType typeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public long[] EntityKeys {
            get {
                return this.entityKeysField;
            }
            set {
                this.entityKeysField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public enEntityType Type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsStore/")]
    public partial class dtoVolumeListForSeries {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsStore/")]
    public partial class dtoStorageVolumes2DResult {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsStore/")]
    public partial class dtoStorageVolumes3DResult {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsStore/")]
    public partial class ResultEx {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsStore/")]
    public partial class dtoReportInfo {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsStore/")]
    public partial class dtoDeleteEntitiesResponse {
        
        private bool generalSuccessField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool GeneralSuccess {
            get {
                return this.generalSuccessField;
            }
            set {
                this.generalSuccessField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    public class wsStoreServiceSoapClient : System.ServiceModel.ClientBase<ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsStore.wsStoreServiceSoap>, ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsStore.wsStoreServiceSoap {
        
        public enum EndpointConfiguration {
            
            wsStoreServiceSoap,
            
            wsStoreServiceSoap12,
        }
        
        public wsStoreServiceSoapClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(wsStoreServiceSoapClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public void RegisterVolumesForSeries(dtoVolumeListForSeries a_dtoVolumeListForSeries, string dicomTagHint) {
            base.Channel.RegisterVolumesForSeries(a_dtoVolumeListForSeries, dicomTagHint);
        }
        
        public System.Threading.Tasks.Task RegisterVolumesForSeriesAsync(dtoVolumeListForSeries a_dtoVolumeListForSeries, string dicomTagHint) {
            return base.Channel.RegisterVolumesForSeriesAsync(a_dtoVolumeListForSeries, dicomTagHint);
        }
        
        public int CreateVolumes(string[] SeriesInstanceUIDs, string receiverURL, int format) {
            return base.Channel.CreateVolumes(SeriesInstanceUIDs, receiverURL, format);
        }
        
        public System.Threading.Tasks.Task<int> CreateVolumesAsync(string[] SeriesInstanceUIDs, string receiverURL, int format) {
            return base.Channel.CreateVolumesAsync(SeriesInstanceUIDs, receiverURL, format);
        }
        
        public dtoDeleteEntitiesResponse DeleteEntity(dtoDeleteEntitiesRequest a_dtoDeleteEntitiesRequest) {
            return base.Channel.DeleteEntity(a_dtoDeleteEntitiesRequest);
        }
        
        public System.Threading.Tasks.Task<dtoDeleteEntitiesResponse> DeleteEntityAsync(dtoDeleteEntitiesRequest a_dtoDeleteEntitiesRequest) {
            return base.Channel.DeleteEntityAsync(a_dtoDeleteEntitiesRequest);
        }
        
        public dtoStorageVolumes3DResult GetStorageVolumes3D() {
            return base.Channel.GetStorageVolumes3D();
        }
        
        public System.Threading.Tasks.Task<dtoStorageVolumes3DResult> GetStorageVolumes3DAsync() {
            return base.Channel.GetStorageVolumes3DAsync();
        }
        
        public dtoStorageVolumes2DResult GetStorageVolumes2D() {
            return base.Channel.GetStorageVolumes2D();
        }
        
        public System.Threading.Tasks.Task<dtoStorageVolumes2DResult> GetStorageVolumes2DAsync() {
            return base.Channel.GetStorageVolumes2DAsync();
        }
        
        public void ClearVolumes(int[] studyDatabaseKeys, int[] seriesDatabaseKeys, bool deleteVolumes) {
            base.Channel.ClearVolumes(studyDatabaseKeys, seriesDatabaseKeys, deleteVolumes);
        }
        
        public System.Threading.Tasks.Task ClearVolumesAsync(int[] studyDatabaseKeys, int[] seriesDatabaseKeys, bool deleteVolumes) {
            return base.Channel.ClearVolumesAsync(studyDatabaseKeys, seriesDatabaseKeys, deleteVolumes);
        }
        
        public ResultEx AddReport(string login, string studyInstanceUID, string timeStamp, int initialStatus) {
            return base.Channel.AddReport(login, studyInstanceUID, timeStamp, initialStatus);
        }
        
        public System.Threading.Tasks.Task<ResultEx> AddReportAsync(string login, string studyInstanceUID, string timeStamp, int initialStatus) {
            return base.Channel.AddReportAsync(login, studyInstanceUID, timeStamp, initialStatus);
        }
        
        public ResultEx UpdateReport(int reportID, string login, int volumeID, string filePath, int status, string timeStamp) {
            return base.Channel.UpdateReport(reportID, login, volumeID, filePath, status, timeStamp);
        }
        
        public System.Threading.Tasks.Task<ResultEx> UpdateReportAsync(int reportID, string login, int volumeID, string filePath, int status, string timeStamp) {
            return base.Channel.UpdateReportAsync(reportID, login, volumeID, filePath, status, timeStamp);
        }
        
        public dtoReportInfo[] GetReportInfo(int[] keys, int keyType) {
            return base.Channel.GetReportInfo(keys, keyType);
        }
        
        public System.Threading.Tasks.Task<dtoReportInfo[]> GetReportInfoAsync(int[] keys, int keyType) {
            return base.Channel.GetReportInfoAsync(keys, keyType);
        }
        
        public dtoReportInfo[] GetReportInfoByUID(string[] studyInstanceUIDs) {
            return base.Channel.GetReportInfoByUID(studyInstanceUIDs);
        }
        
        public System.Threading.Tasks.Task<dtoReportInfo[]> GetReportInfoByUIDAsync(string[] studyInstanceUIDs) {
            return base.Channel.GetReportInfoByUIDAsync(studyInstanceUIDs);
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.wsStoreServiceSoap)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.wsStoreServiceSoap12)) {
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
