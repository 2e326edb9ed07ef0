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
