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
