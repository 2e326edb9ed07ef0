namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.imaging-vendor.example/wsBrowser/", ConfigurationName="ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser.wsBrowserServiceSoap")]
    public interface wsBrowserServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetRISOrder", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoRISOrderQueryResult GetRISOrder(dtoRISOrderQuery a_dtoRISOrderQuery);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetRISOrder", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoRISOrderQueryResult> GetRISOrderAsync(dtoRISOrderQuery a_dtoRISOrderQuery);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetImage", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoImage[] GetImage(int inSeriesKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetImage", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoImage[]> GetImageAsync(int inSeriesKey);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetVolumeImage", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoImage[] GetVolumeImage(int[] inVolumeKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetVolumeImage", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoImage[]> GetVolumeImageAsync(int[] inVolumeKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetImagePaths", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoImagePaths[] GetImagePaths(string[] inSOPInstanceUIDs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetImagePaths", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoImagePaths[]> GetImagePathsAsync(string[] inSOPInstanceUIDs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/UpdateSavedImageProperties", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void UpdateSavedImageProperties(dtoImagePaths[] inImagePaths);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/UpdateSavedImageProperties", ReplyAction="*")]
        System.Threading.Tasks.Task UpdateSavedImagePropertiesAsync(dtoImagePaths[] inImagePaths);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetPresentationStateImages", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoImage[] GetPresentationStateImages(string SOPInstanceUIDOfPresentationState);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetPresentationStateImages", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoImage[]> GetPresentationStateImagesAsync(string SOPInstanceUIDOfPresentationState);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetImagesBySOPInstanceUID", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoImage[] GetImagesBySOPInstanceUID(string[] inSOPInstanceUIDs, bool onlineOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetImagesBySOPInstanceUID", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoImage[]> GetImagesBySOPInstanceUIDAsync(string[] inSOPInstanceUIDs, bool onlineOnly);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetStudy", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoStudyQueryResult GetStudy(dtoStudyQuery a_dtoStudyQuery);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetStudy", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoStudyQueryResult> GetStudyAsync(dtoStudyQuery a_dtoStudyQuery);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetStudiesByAccessions", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoStudyByAccessionResult GetStudiesByAccessions(string[] inSearchKeys, int inSearchKeyType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetStudiesByAccessions", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoStudyByAccessionResult> GetStudiesByAccessionsAsync(string[] inSearchKeys, int inSearchKeyType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetStudyImageCount", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoStudyImageCount[] GetStudyImageCount(int[] studyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetStudyImageCount", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoStudyImageCount[]> GetStudyImageCountAsync(int[] studyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetProcStepStatusInfoAll", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoProcStepStatusInfoResult GetProcStepStatusInfoAll();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetProcStepStatusInfoAll", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoProcStepStatusInfoResult> GetProcStepStatusInfoAllAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetProcStepPriorityInfoAll", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoProcStepPriorityInfoResult GetProcStepPriorityInfoAll();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetProcStepPriorityInfoAll", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoProcStepPriorityInfoResult> GetProcStepPriorityInfoAllAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/SetProcStepStatus", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        int SetProcStepStatus(dtoProcStepStatusQuery a_dtoProcStepStatusQuery);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/SetProcStepStatus", ReplyAction="*")]
        System.Threading.Tasks.Task<int> SetProcStepStatusAsync(dtoProcStepStatusQuery a_dtoProcStepStatusQuery);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetSeries", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoSeriesQueryResult GetSeries(dtoSeriesQuery a_dtoSeriesQuery);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetSeries", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoSeriesQueryResult> GetSeriesAsync(dtoSeriesQuery a_dtoSeriesQuery);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetSeriesInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoSeriesInfo[] GetSeriesInfo(string InstanceUID, bool IsStudy);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetSeriesInfo", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoSeriesInfo[]> GetSeriesInfoAsync(string InstanceUID, bool IsStudy);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/IsSeriesInConverterQueue", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        IsSeriesInConverterQueueResponse IsSeriesInConverterQueue(IsSeriesInConverterQueueRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/IsSeriesInConverterQueue", ReplyAction="*")]
        System.Threading.Tasks.Task<IsSeriesInConverterQueueResponse> IsSeriesInConverterQueueAsync(IsSeriesInConverterQueueRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetArchivingState", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetArchivingStateResponse GetArchivingState(GetArchivingStateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetArchivingState", ReplyAction="*")]
        System.Threading.Tasks.Task<GetArchivingStateResponse> GetArchivingStateAsync(GetArchivingStateRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/SetArchivingProtection", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetArchivingProtection(int[] inStudyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/SetArchivingProtection", ReplyAction="*")]
        System.Threading.Tasks.Task SetArchivingProtectionAsync(int[] inStudyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/ArchiveStudy", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void ArchiveStudy(int[] inStudyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/ArchiveStudy", ReplyAction="*")]
        System.Threading.Tasks.Task ArchiveStudyAsync(int[] inStudyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetPatientResults", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoPatientReportResult GetPatientResults(string name, string id, string birthdate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetPatientResults", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoPatientReportResult> GetPatientResultsAsync(string name, string id, string birthdate);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetResultInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoPatientReportResult GetResultInfo(string studyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetResultInfo", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoPatientReportResult> GetResultInfoAsync(string studyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetPatientNames", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetPatientNamesResponse GetPatientNames(GetPatientNamesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetPatientNames", ReplyAction="*")]
        System.Threading.Tasks.Task<GetPatientNamesResponse> GetPatientNamesAsync(GetPatientNamesRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetPatientLocations", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string[] GetPatientLocations(string inUserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetPatientLocations", ReplyAction="*")]
        System.Threading.Tasks.Task<string[]> GetPatientLocationsAsync(string inUserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetInstitutionNames", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string[] GetInstitutionNames(string inUserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetInstitutionNames", ReplyAction="*")]
        System.Threading.Tasks.Task<string[]> GetInstitutionNamesAsync(string inUserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetBodyParts", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string[] GetBodyParts(string inUserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetBodyParts", ReplyAction="*")]
        System.Threading.Tasks.Task<string[]> GetBodyPartsAsync(string inUserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetOrderingDepartments", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string[] GetOrderingDepartments();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetOrderingDepartments", ReplyAction="*")]
        System.Threading.Tasks.Task<string[]> GetOrderingDepartmentsAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetOrderStatuses", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string[] GetOrderStatuses();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetOrderStatuses", ReplyAction="*")]
        System.Threading.Tasks.Task<string[]> GetOrderStatusesAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetStationNames", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        string[] GetStationNames(string inUserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetStationNames", ReplyAction="*")]
        System.Threading.Tasks.Task<string[]> GetStationNamesAsync(string inUserName);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/DataAvailableOnServer", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        bool DataAvailableOnServer(string queryString);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/DataAvailableOnServer", ReplyAction="*")]
        System.Threading.Tasks.Task<bool> DataAvailableOnServerAsync(string queryString);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetImagesForPreview", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoImageForPreview[] GetImagesForPreview(string inStudyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetImagesForPreview", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoImageForPreview[]> GetImagesForPreviewAsync(string inStudyKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetMappedPatientIDs", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoPatient[] GetMappedPatientIDs(string inPatientID, string inIssuer);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetMappedPatientIDs", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoPatient[]> GetMappedPatientIDsAsync(string inPatientID, string inIssuer);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetCustomColumns", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoColumnInfo[] GetCustomColumns(ColumnType type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetCustomColumns", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoColumnInfo[]> GetCustomColumnsAsync(ColumnType type);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetImportEntry", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ImportEntry[] GetImportEntry(TagValue[] inRequest);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsBrowser/GetImportEntry", ReplyAction="*")]
        System.Threading.Tasks.Task<ImportEntry[]> GetImportEntryAsync(TagValue[] inRequest);
    }
}

namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsQC {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.imaging-vendor.example/wsQC/", ConfigurationName="ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsQC.wsQCServiceSoap")]
    public interface wsQCServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsQC/AddJob", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoQCJobResultList AddJob(dtoQCJob a_dtoQCJob);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsQC/AddJob", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoQCJobResultList> AddJobAsync(dtoQCJob a_dtoQCJob);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsQC/GetJobStatus", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoQCJobStatusList GetJobStatus(int[] JobIDs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsQC/GetJobStatus", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoQCJobStatusList> GetJobStatusAsync(int[] JobIDs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsQC/SetRISOrderAssignment", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetRISOrderAssignment(int inOrderDbKey, int inValue);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsQC/SetRISOrderAssignment", ReplyAction="*")]
        System.Threading.Tasks.Task SetRISOrderAssignmentAsync(int inOrderDbKey, int inValue);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsQC/SetDeleteProtections", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void SetDeleteProtections(string inLoginName, int[] inPatientKeys, bool inDeleteProtection);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsQC/SetDeleteProtections", ReplyAction="*")]
        System.Threading.Tasks.Task SetDeleteProtectionsAsync(string inLoginName, int[] inPatientKeys, bool inDeleteProtection);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsQC/GetDeleteProtections", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        [return: System.ServiceModel.MessageParameterAttribute(Name="ioDeleteProtections")]
        bool[] GetDeleteProtections(int[] inPatientKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsQC/GetDeleteProtections", ReplyAction="*")]
        [return: System.ServiceModel.MessageParameterAttribute(Name="ioDeleteProtections")]
        System.Threading.Tasks.Task<bool[]> GetDeleteProtectionsAsync(int[] inPatientKeys);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsQC/DeleteMappedPatientIDs", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void DeleteMappedPatientIDs(dtoPatient patient, dtoPatient[] mappedPatients);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsQC/DeleteMappedPatientIDs", ReplyAction="*")]
        System.Threading.Tasks.Task DeleteMappedPatientIDsAsync(dtoPatient patient, dtoPatient[] mappedPatients);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsQC/AddMappedPatientIDs", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void AddMappedPatientIDs(dtoPatient[] patients);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsQC/AddMappedPatientIDs", ReplyAction="*")]
        System.Threading.Tasks.Task AddMappedPatientIDsAsync(dtoPatient[] patients);
    }
}

namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsSession {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.imaging-vendor.example/wsClientSession/")]
    public enum enumChangePasswordResult {
        
        CHANGEPASSWORD_INTERNAL_ERROR,
        
        CHANGEPASSWORD_OK,
        
        CHANGEPASSWORD_USER_DOES_NOT_EXIST,
        
        CHANGEPASSWORD_AUTHENTICATION_ERROR,
        
        CHANGEPASSWORD_AD_LOGIN_DISABLED,
        
        CHANGEPASSWORD_AD_INTERNAL_ERROR,
        
        CHANGEPASSWORD_AD_AUTHENTICATION_ERROR,
        
        CHANGEPASSWORD_AD_POLICY_NOT_FULFILLED,
        
        CHANGEPASSWORD_AD_CONSTRAINT_VIOLATION,
        
        CHANGEPASSWORD_AD_OK,
        
        CHANGEPASSWORD_INVALID_LENGTH,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.imaging-vendor.example/wsClientSession/", ConfigurationName="ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsSession.wsSessionServiceSoap")]
    public interface wsSessionServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsClientSession/Launch3DSession", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoLaunch3DSessionResult Launch3DSession(dtoLaunch3DSession a_dtoLaunch3DSession);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsClientSession/Launch3DSession", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoLaunch3DSessionResult> Launch3DSessionAsync(dtoLaunch3DSession a_dtoLaunch3DSession);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsClientSession/CheckAdminLogin", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        int CheckAdminLogin(dtoCheckAdminLogin dtoParamsAdminLogin);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsClientSession/CheckAdminLogin", ReplyAction="*")]
        System.Threading.Tasks.Task<int> CheckAdminLoginAsync(dtoCheckAdminLogin dtoParamsAdminLogin);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsClientSession/ChangePassword", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoUserPassChangeResponse ChangePassword(dtoUserPassChangeRequest a_dtoUserPassChangeRequest);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsClientSession/ChangePassword", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoUserPassChangeResponse> ChangePasswordAsync(dtoUserPassChangeRequest a_dtoUserPassChangeRequest);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsClientSession/ReportCrash", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ReportCrashResponse ReportCrash(ReportCrashRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsClientSession/ReportCrash", ReplyAction="*")]
        System.Threading.Tasks.Task<ReportCrashResponse> ReportCrashAsync(ReportCrashRequest request);
    }
}

namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsStore {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.imaging-vendor.example/wsStore/")]
    public enum enEntityType {
        
        Patient,
        
        Study,
        
        Series,
        
        Volume,
        
        Image,
    }
}
