namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsBrowser/")]
    public enum ColumnType {
        
        RISOrder,
        
        Study,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsBrowser/")]
    public enum SortOrders {
        
        ascending,
        
        descending,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsBrowser/")]
    public enum StudySortCriterions {
        
        PatientName,
        
        PatientID,
        
        PatientBirthDate,
        
        PatientSex,
        
        Insertion,
        
        Modality,
        
        StudyDate,
        
        StudyTime,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.mc.com/wsBrowser/", ConfigurationName="wsBrowser.wsBrowserServiceSoap")]
    public interface wsBrowserServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetRISOrder", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoRISOrderQueryResult GetRISOrder(dtoRISOrderQuery a_dtoRISOrderQuery);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetRISOrder", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<dtoRISOrderQueryResult> GetRISOrderAsync(dtoRISOrderQuery a_dtoRISOrderQuery);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetImage", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoImage[] GetImage(int inSeriesKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetImage", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<dtoImage[]> GetImageAsync(int inSeriesKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetVolumeImage", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoImage[] GetVolumeImage(int[] inVolumeKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetVolumeImage", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<dtoImage[]> GetVolumeImageAsync(int[] inVolumeKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetImagePaths", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoImagePaths[] GetImagePaths(string[] inSOPInstanceUIDs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetImagePaths", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<dtoImagePaths[]> GetImagePathsAsync(string[] inSOPInstanceUIDs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/UpdateSavedImageProperties", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void UpdateSavedImageProperties(dtoImagePaths[] inImagePaths);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/UpdateSavedImageProperties", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task UpdateSavedImagePropertiesAsync(dtoImagePaths[] inImagePaths);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetPresentationStateImages", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoImage[] GetPresentationStateImages(string SOPInstanceUIDOfPresentationState);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetPresentationStateImages", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<dtoImage[]> GetPresentationStateImagesAsync(string SOPInstanceUIDOfPresentationState);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetImagesBySOPInstanceUID", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoImage[] GetImagesBySOPInstanceUID(string[] inSOPInstanceUIDs, bool onlineOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetImagesBySOPInstanceUID", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<dtoImage[]> GetImagesBySOPInstanceUIDAsync(string[] inSOPInstanceUIDs, bool onlineOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetStudy", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoStudyQueryResult GetStudy(dtoStudyQuery a_dtoStudyQuery);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetStudy", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<dtoStudyQueryResult> GetStudyAsync(dtoStudyQuery a_dtoStudyQuery);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetStudiesByAccessions", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoStudyByAccessionResult GetStudiesByAccessions(string[] inSearchKeys, int inSearchKeyType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetStudiesByAccessions", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<dtoStudyByAccessionResult> GetStudiesByAccessionsAsync(string[] inSearchKeys, int inSearchKeyType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetStudyImageCount", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoStudyImageCount[] GetStudyImageCount(int[] studyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetStudyImageCount", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<dtoStudyImageCount[]> GetStudyImageCountAsync(int[] studyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetProcStepStatusInfoAll", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoProcStepStatusInfoResult GetProcStepStatusInfoAll();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetProcStepStatusInfoAll", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<dtoProcStepStatusInfoResult> GetProcStepStatusInfoAllAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetProcStepPriorityInfoAll", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoProcStepPriorityInfoResult GetProcStepPriorityInfoAll();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetProcStepPriorityInfoAll", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<dtoProcStepPriorityInfoResult> GetProcStepPriorityInfoAllAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/SetProcStepStatus", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        int SetProcStepStatus(dtoProcStepStatusQuery a_dtoProcStepStatusQuery);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/SetProcStepStatus", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<int> SetProcStepStatusAsync(dtoProcStepStatusQuery a_dtoProcStepStatusQuery);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetSeries", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoSeriesQueryResult GetSeries(dtoSeriesQuery a_dtoSeriesQuery);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetSeries", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<dtoSeriesQueryResult> GetSeriesAsync(dtoSeriesQuery a_dtoSeriesQuery);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetSeriesInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoSeriesInfo[] GetSeriesInfo(string InstanceUID, bool IsStudy);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetSeriesInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<dtoSeriesInfo[]> GetSeriesInfoAsync(string InstanceUID, bool IsStudy);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/IsSeriesInConverterQueue", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        IsSeriesInConverterQueueResponse IsSeriesInConverterQueue(IsSeriesInConverterQueueRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/IsSeriesInConverterQueue", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<IsSeriesInConverterQueueResponse> IsSeriesInConverterQueueAsync(IsSeriesInConverterQueueRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetArchivingState", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetArchivingStateResponse GetArchivingState(GetArchivingStateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetArchivingState", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetArchivingStateResponse> GetArchivingStateAsync(GetArchivingStateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/SetArchivingProtection", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetArchivingProtection(int[] inStudyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/SetArchivingProtection", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task SetArchivingProtectionAsync(int[] inStudyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/ArchiveStudy", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void ArchiveStudy(int[] inStudyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/ArchiveStudy", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task ArchiveStudyAsync(int[] inStudyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetPatientResults", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoPatientReportResult GetPatientResults(string name, string id, string birthdate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetPatientResults", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<dtoPatientReportResult> GetPatientResultsAsync(string name, string id, string birthdate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetResultInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoPatientReportResult GetResultInfo(string studyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetResultInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<dtoPatientReportResult> GetResultInfoAsync(string studyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetPatientNames", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetPatientNamesResponse GetPatientNames(GetPatientNamesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetPatientNames", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<GetPatientNamesResponse> GetPatientNamesAsync(GetPatientNamesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetPatientLocations", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string[] GetPatientLocations(string inUserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetPatientLocations", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<string[]> GetPatientLocationsAsync(string inUserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetInstitutionNames", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string[] GetInstitutionNames(string inUserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetInstitutionNames", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<string[]> GetInstitutionNamesAsync(string inUserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetBodyParts", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string[] GetBodyParts(string inUserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetBodyParts", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<string[]> GetBodyPartsAsync(string inUserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetOrderingDepartments", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string[] GetOrderingDepartments();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetOrderingDepartments", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<string[]> GetOrderingDepartmentsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetOrderStatuses", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string[] GetOrderStatuses();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetOrderStatuses", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<string[]> GetOrderStatusesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetStationNames", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string[] GetStationNames(string inUserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetStationNames", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<string[]> GetStationNamesAsync(string inUserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/DataAvailableOnServer", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        bool DataAvailableOnServer(string queryString);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/DataAvailableOnServer", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<bool> DataAvailableOnServerAsync(string queryString);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetImagesForPreview", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoImageForPreview[] GetImagesForPreview(string inStudyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetImagesForPreview", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<dtoImageForPreview[]> GetImagesForPreviewAsync(string inStudyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetMappedPatientIDs", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoPatient[] GetMappedPatientIDs(string inPatientID, string inIssuer);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetMappedPatientIDs", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<dtoPatient[]> GetMappedPatientIDsAsync(string inPatientID, string inIssuer);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetCustomColumns", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoColumnInfo[] GetCustomColumns(ColumnType type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetCustomColumns", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<dtoColumnInfo[]> GetCustomColumnsAsync(ColumnType type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetImportEntry", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ImportEntry[] GetImportEntry(TagValue[] inRequest);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsBrowser/GetImportEntry", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        System.Threading.Tasks.Task<ImportEntry[]> GetImportEntryAsync(TagValue[] inRequest);
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3761.0")]
    public interface wsBrowserServiceSoapChannel : ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.wsBrowserServiceSoap, System.ServiceModel.IClientChannel {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    public class wsBrowserServiceSoapClient : System.ServiceModel.ClientBase<ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.wsBrowserServiceSoap>, ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.wsBrowserServiceSoap {
        
        public enum EndpointConfiguration {
            
            wsBrowserServiceSoap,
            
            wsBrowserServiceSoap12,
        }
        
        public wsBrowserServiceSoapClient(EndpointConfiguration endpointConfiguration) : 
                base(wsBrowserServiceSoapClient.GetBindingForEndpoint(endpointConfiguration), wsBrowserServiceSoapClient.GetEndpointAddress(endpointConfiguration)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public wsBrowserServiceSoapClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(wsBrowserServiceSoapClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public wsBrowserServiceSoapClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(wsBrowserServiceSoapClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public wsBrowserServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        public dtoRISOrderQueryResult GetRISOrder(dtoRISOrderQuery a_dtoRISOrderQuery) {
            return base.Channel.GetRISOrder(a_dtoRISOrderQuery);
        }
        
        public System.Threading.Tasks.Task<dtoRISOrderQueryResult> GetRISOrderAsync(dtoRISOrderQuery a_dtoRISOrderQuery) {
            return base.Channel.GetRISOrderAsync(a_dtoRISOrderQuery);
        }

        public dtoImage[] GetImage(int inSeriesKey) {
            return base.Channel.GetImage(inSeriesKey);
        }
        
        public System.Threading.Tasks.Task<dtoImage[]> GetImageAsync(int inSeriesKey) {
            return base.Channel.GetImageAsync(inSeriesKey);
        }
        
        public dtoImage[] GetVolumeImage(int[] inVolumeKeys) {
            return base.Channel.GetVolumeImage(inVolumeKeys);
        }
        
        public System.Threading.Tasks.Task<dtoImage[]> GetVolumeImageAsync(int[] inVolumeKeys) {
            return base.Channel.GetVolumeImageAsync(inVolumeKeys);
        }
        
        public dtoImagePaths[] GetImagePaths(string[] inSOPInstanceUIDs) {
            return base.Channel.GetImagePaths(inSOPInstanceUIDs);
        }
        
        public System.Threading.Tasks.Task<dtoImagePaths[]> GetImagePathsAsync(string[] inSOPInstanceUIDs) {
            return base.Channel.GetImagePathsAsync(inSOPInstanceUIDs);
        }
        
        public void UpdateSavedImageProperties(dtoImagePaths[] inImagePaths) {
            base.Channel.UpdateSavedImageProperties(inImagePaths);
        }
        
        public System.Threading.Tasks.Task UpdateSavedImagePropertiesAsync(dtoImagePaths[] inImagePaths) {
            return base.Channel.UpdateSavedImagePropertiesAsync(inImagePaths);
        }
        
        public dtoImage[] GetPresentationStateImages(string SOPInstanceUIDOfPresentationState) {
            return base.Channel.GetPresentationStateImages(SOPInstanceUIDOfPresentationState);
        }
        
        public System.Threading.Tasks.Task<dtoImage[]> GetPresentationStateImagesAsync(string SOPInstanceUIDOfPresentationState) {
            return base.Channel.GetPresentationStateImagesAsync(SOPInstanceUIDOfPresentationState);
        }
        
        public dtoImage[] GetImagesBySOPInstanceUID(string[] inSOPInstanceUIDs, bool onlineOnly) {
            return base.Channel.GetImagesBySOPInstanceUID(inSOPInstanceUIDs, onlineOnly);
        }
        
        public System.Threading.Tasks.Task<dtoImage[]> GetImagesBySOPInstanceUIDAsync(string[] inSOPInstanceUIDs, bool onlineOnly) {
            return base.Channel.GetImagesBySOPInstanceUIDAsync(inSOPInstanceUIDs, onlineOnly);
        }
        
        public dtoStudyQueryResult GetStudy(dtoStudyQuery a_dtoStudyQuery) {
            return base.Channel.GetStudy(a_dtoStudyQuery);
        }
        
        public System.Threading.Tasks.Task<dtoStudyQueryResult> GetStudyAsync(dtoStudyQuery a_dtoStudyQuery) {
            return base.Channel.GetStudyAsync(a_dtoStudyQuery);
        }
        
        public dtoStudyByAccessionResult GetStudiesByAccessions(string[] inSearchKeys, int inSearchKeyType) {
            return base.Channel.GetStudiesByAccessions(inSearchKeys, inSearchKeyType);
        }
        
        public System.Threading.Tasks.Task<dtoStudyByAccessionResult> GetStudiesByAccessionsAsync(string[] inSearchKeys, int inSearchKeyType) {
            return base.Channel.GetStudiesByAccessionsAsync(inSearchKeys, inSearchKeyType);
        }
        
        public dtoStudyImageCount[] GetStudyImageCount(int[] studyKeys) {
            return base.Channel.GetStudyImageCount(studyKeys);
        }
        
        public System.Threading.Tasks.Task<dtoStudyImageCount[]> GetStudyImageCountAsync(int[] studyKeys) {
            return base.Channel.GetStudyImageCountAsync(studyKeys);
        }
        
        public dtoProcStepStatusInfoResult GetProcStepStatusInfoAll() {
            return base.Channel.GetProcStepStatusInfoAll();
        }
        
        public System.Threading.Tasks.Task<dtoProcStepStatusInfoResult> GetProcStepStatusInfoAllAsync() {
            return base.Channel.GetProcStepStatusInfoAllAsync();
        }
        
        public dtoProcStepPriorityInfoResult GetProcStepPriorityInfoAll() {
            return base.Channel.GetProcStepPriorityInfoAll();
        }
        
        public System.Threading.Tasks.Task<dtoProcStepPriorityInfoResult> GetProcStepPriorityInfoAllAsync() {
            return base.Channel.GetProcStepPriorityInfoAllAsync();
        }
        
        public int SetProcStepStatus(dtoProcStepStatusQuery a_dtoProcStepStatusQuery) {
            return base.Channel.SetProcStepStatus(a_dtoProcStepStatusQuery);
        }

        public System.Threading.Tasks.Task<int> SetProcStepStatusAsync(dtoProcStepStatusQuery a_dtoProcStepStatusQuery) {
            return base.Channel.SetProcStepStatusAsync(a_dtoProcStepStatusQuery);
        }

        public dtoSeriesQueryResult GetSeries(dtoSeriesQuery a_dtoSeriesQuery) {
            return base.Channel.GetSeries(a_dtoSeriesQuery);
        }
        
        public System.Threading.Tasks.Task<dtoSeriesQueryResult> GetSeriesAsync(dtoSeriesQuery a_dtoSeriesQuery) {
            return base.Channel.GetSeriesAsync(a_dtoSeriesQuery);
        }
        
        public dtoSeriesInfo[] GetSeriesInfo(string InstanceUID, bool IsStudy) {
            return base.Channel.GetSeriesInfo(InstanceUID, IsStudy);
        }
        
        public System.Threading.Tasks.Task<dtoSeriesInfo[]> GetSeriesInfoAsync(string InstanceUID, bool IsStudy) {
            return base.Channel.GetSeriesInfoAsync(InstanceUID, IsStudy);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.IsSeriesInConverterQueueResponse ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.wsBrowserServiceSoap.IsSeriesInConverterQueue(ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.IsSeriesInConverterQueueRequest request) {
            return base.Channel.IsSeriesInConverterQueue(request);
        }
        
        public bool IsSeriesInConverterQueue(string SeriesInstanceUID, out int Progress) {
            ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.IsSeriesInConverterQueueRequest inValue = new ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.IsSeriesInConverterQueueRequest();
            inValue.SeriesInstanceUID = SeriesInstanceUID;
            ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.IsSeriesInConverterQueueResponse retVal = ((ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.wsBrowserServiceSoap)(this)).IsSeriesInConverterQueue(inValue);
            Progress = retVal.Progress;
            return retVal.IsSeriesInConverterQueueResult;
        }
        
        public System.Threading.Tasks.Task<ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.IsSeriesInConverterQueueResponse> IsSeriesInConverterQueueAsync(ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.IsSeriesInConverterQueueRequest request) {
            return base.Channel.IsSeriesInConverterQueueAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.GetArchivingStateResponse ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.wsBrowserServiceSoap.GetArchivingState(ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.GetArchivingStateRequest request) {
            return base.Channel.GetArchivingState(request);
        }
        
        public bool GetArchivingState(int inStudyKey, out int ioOnlineState, out int ioArchiveState, out bool ioMigrate) {
            ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.GetArchivingStateRequest inValue = new ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.GetArchivingStateRequest();
            inValue.inStudyKey = inStudyKey;
            ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.GetArchivingStateResponse retVal = ((ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.wsBrowserServiceSoap)(this)).GetArchivingState(inValue);
            ioOnlineState = retVal.ioOnlineState;
            ioArchiveState = retVal.ioArchiveState;
            ioMigrate = retVal.ioMigrate;
            return retVal.GetArchivingStateResult;
        }
        
        public System.Threading.Tasks.Task<ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.GetArchivingStateResponse> GetArchivingStateAsync(ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.GetArchivingStateRequest request) {
            return base.Channel.GetArchivingStateAsync(request);
        }
        
        public void SetArchivingProtection(int[] inStudyKeys) {
            base.Channel.SetArchivingProtection(inStudyKeys);
        }
        
        public System.Threading.Tasks.Task SetArchivingProtectionAsync(int[] inStudyKeys) {
            return base.Channel.SetArchivingProtectionAsync(inStudyKeys);
        }
        
        public void ArchiveStudy(int[] inStudyKeys) {
            base.Channel.ArchiveStudy(inStudyKeys);
        }
        
        public System.Threading.Tasks.Task ArchiveStudyAsync(int[] inStudyKeys) {
            return base.Channel.ArchiveStudyAsync(inStudyKeys);
        }
        
        public dtoPatientReportResult GetPatientResults(string name, string id, string birthdate) {
            return base.Channel.GetPatientResults(name, id, birthdate);
        }
        
        public System.Threading.Tasks.Task<dtoPatientReportResult> GetPatientResultsAsync(string name, string id, string birthdate) {
            return base.Channel.GetPatientResultsAsync(name, id, birthdate);
        }
        
        public dtoPatientReportResult GetResultInfo(string studyKeys) {
            return base.Channel.GetResultInfo(studyKeys);
        }
        
        public System.Threading.Tasks.Task<dtoPatientReportResult> GetResultInfoAsync(string studyKeys) {
            return base.Channel.GetResultInfoAsync(studyKeys);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.GetPatientNamesResponse ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.wsBrowserServiceSoap.GetPatientNames(ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.GetPatientNamesRequest request) {
            return base.Channel.GetPatientNames(request);
        }
        
        public string[][] GetPatientNames(string[] arrStudyInstanceUIDs) {
            ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.GetPatientNamesRequest inValue = new ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.GetPatientNamesRequest();
            inValue.arrStudyInstanceUIDs = arrStudyInstanceUIDs;
            ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.GetPatientNamesResponse retVal = ((ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.wsBrowserServiceSoap)(this)).GetPatientNames(inValue);
            return retVal.GetPatientNamesResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.GetPatientNamesResponse> ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.wsBrowserServiceSoap.GetPatientNamesAsync(ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.GetPatientNamesRequest request) {
            return base.Channel.GetPatientNamesAsync(request);
        }
        
        public System.Threading.Tasks.Task<ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.GetPatientNamesResponse> GetPatientNamesAsync(string[] arrStudyInstanceUIDs) {
            ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.GetPatientNamesRequest inValue = new ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.GetPatientNamesRequest();
            inValue.arrStudyInstanceUIDs = arrStudyInstanceUIDs;
            return ((ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.wsBrowserServiceSoap)(this)).GetPatientNamesAsync(inValue);
        }
        
        public string[] GetPatientLocations(string inUserName) {
            return base.Channel.GetPatientLocations(inUserName);
        }
        
        public System.Threading.Tasks.Task<string[]> GetPatientLocationsAsync(string inUserName) {
            return base.Channel.GetPatientLocationsAsync(inUserName);
        }
        
        public string[] GetInstitutionNames(string inUserName) {
            return base.Channel.GetInstitutionNames(inUserName);
        }
        
        public System.Threading.Tasks.Task<string[]> GetInstitutionNamesAsync(string inUserName) {
            return base.Channel.GetInstitutionNamesAsync(inUserName);
        }
        
        public string[] GetBodyParts(string inUserName) {
            return base.Channel.GetBodyParts(inUserName);
        }
        
        public System.Threading.Tasks.Task<string[]> GetBodyPartsAsync(string inUserName) {
            return base.Channel.GetBodyPartsAsync(inUserName);
        }
        
        public string[] GetOrderingDepartments() {
            return base.Channel.GetOrderingDepartments();
        }
        
        public System.Threading.Tasks.Task<string[]> GetOrderingDepartmentsAsync() {
            return base.Channel.GetOrderingDepartmentsAsync();
        }
        
        public string[] GetOrderStatuses() {
            return base.Channel.GetOrderStatuses();
        }
        
        public System.Threading.Tasks.Task<string[]> GetOrderStatusesAsync() {
            return base.Channel.GetOrderStatusesAsync();
        }
        
        public string[] GetStationNames(string inUserName) {
            return base.Channel.GetStationNames(inUserName);
        }
        
        public System.Threading.Tasks.Task<string[]> GetStationNamesAsync(string inUserName) {
            return base.Channel.GetStationNamesAsync(inUserName);
        }
        
        public bool DataAvailableOnServer(string queryString) {
            return base.Channel.DataAvailableOnServer(queryString);
        }
        
        public System.Threading.Tasks.Task<bool> DataAvailableOnServerAsync(string queryString) {
            return base.Channel.DataAvailableOnServerAsync(queryString);
        }
        
        public dtoImageForPreview[] GetImagesForPreview(string inStudyKeys) {
            return base.Channel.GetImagesForPreview(inStudyKeys);
        }
        
        public System.Threading.Tasks.Task<dtoImageForPreview[]> GetImagesForPreviewAsync(string inStudyKeys) {
            return base.Channel.GetImagesForPreviewAsync(inStudyKeys);
        }
        
        public dtoPatient[] GetMappedPatientIDs(string inPatientID, string inIssuer) {
            return base.Channel.GetMappedPatientIDs(inPatientID, inIssuer);
        }
        
        public System.Threading.Tasks.Task<dtoPatient[]> GetMappedPatientIDsAsync(string inPatientID, string inIssuer) {
            return base.Channel.GetMappedPatientIDsAsync(inPatientID, inIssuer);
        }
        
        public dtoColumnInfo[] GetCustomColumns(ColumnType type) {
            return base.Channel.GetCustomColumns(type);
        }
        
        public System.Threading.Tasks.Task<dtoColumnInfo[]> GetCustomColumnsAsync(ColumnType type) {
            return base.Channel.GetCustomColumnsAsync(type);
        }
        
        public ImportEntry[] GetImportEntry(TagValue[] inRequest) {
            return base.Channel.GetImportEntry(inRequest);
        }
        
        public System.Threading.Tasks.Task<ImportEntry[]> GetImportEntryAsync(TagValue[] inRequest) {
            return base.Channel.GetImportEntryAsync(inRequest);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        public virtual System.Threading.Tasks.Task CloseAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.wsBrowserServiceSoap)) {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.wsBrowserServiceSoap12)) {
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
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.wsBrowserServiceSoap)) {
                return new System.ServiceModel.EndpointAddress("http://imageserver.example:8180/ws/wsBrowser/wsBrowser.asmx");
            }
            if ((endpointConfiguration == EndpointConfiguration.wsBrowserServiceSoap12)) {
                return new System.ServiceModel.EndpointAddress("http://imageserver.example:8180/ws/wsBrowser/wsBrowser.asmx");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
    }
}
