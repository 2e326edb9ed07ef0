namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsStorePre7112 {
    using System;
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsStore/")]
    public enum enEntityType {
        
        /// <remarks/>
        Patient = 0,
        
        /// <remarks/>
        Study = 1,
        
        /// <remarks/>
        Series = 2,
        
        /// <remarks/>
        Volume = 3,
        
        /// <remarks/>
        Image = 4,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.mc.com/wsStore/", ConfigurationName="ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsStorePre7112.wsStoreServiceSoap")]
    public interface wsStoreServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/RegisterVolumesForSeries", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void RegisterVolumesForSeries(dtoVolumeListForSeries a_dtoVolumeListForSeries, string dicomTagHint);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/RegisterVolumesForSeries", ReplyAction="*")]
        System.Threading.Tasks.Task RegisterVolumesForSeriesAsync(dtoVolumeListForSeries a_dtoVolumeListForSeries, string dicomTagHint);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/CreateVolumes", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        int CreateVolumes(string[] SeriesInstanceUIDs, string receiverURL);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/CreateVolumes", ReplyAction="*")]
        System.Threading.Tasks.Task<int> CreateVolumesAsync(string[] SeriesInstanceUIDs, string receiverURL);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/DeleteEntity", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoDeleteEntitiesResponse DeleteEntity(dtoDeleteEntitiesRequest a_dtoDeleteEntitiesRequest);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/DeleteEntity", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoDeleteEntitiesResponse> DeleteEntityAsync(dtoDeleteEntitiesRequest a_dtoDeleteEntitiesRequest);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/GetStorageVolumes3D", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoStorageVolumes3DResult GetStorageVolumes3D();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/GetStorageVolumes3D", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoStorageVolumes3DResult> GetStorageVolumes3DAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/GetStorageVolumes2D", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoStorageVolumes2DResult GetStorageVolumes2D();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/GetStorageVolumes2D", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoStorageVolumes2DResult> GetStorageVolumes2DAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/ClearVolumes", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        void ClearVolumes(int[] studyDatabaseKeys, int[] seriesDatabaseKeys, bool deleteVolumes);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/ClearVolumes", ReplyAction="*")]
        System.Threading.Tasks.Task ClearVolumesAsync(int[] studyDatabaseKeys, int[] seriesDatabaseKeys, bool deleteVolumes);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/AddReport", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ResultEx AddReport(string login, string studyInstanceUID, string timeStamp, int initialStatus);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/AddReport", ReplyAction="*")]
        System.Threading.Tasks.Task<ResultEx> AddReportAsync(string login, string studyInstanceUID, string timeStamp, int initialStatus);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/UpdateReport", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ResultEx UpdateReport(int reportID, string login, int volumeID, string filePath, int status, string timeStamp);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/UpdateReport", ReplyAction="*")]
        System.Threading.Tasks.Task<ResultEx> UpdateReportAsync(int reportID, string login, int volumeID, string filePath, int status, string timeStamp);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/GetReportInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoReportInfo[] GetReportInfo(int[] keys, int keyType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/GetReportInfo", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoReportInfo[]> GetReportInfoAsync(int[] keys, int keyType);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/GetReportInfoByUID", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoReportInfo[] GetReportInfoByUID(string[] studyInstanceUIDs);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.mc.com/wsStore/GetReportInfoByUID", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoReportInfo[]> GetReportInfoByUIDAsync(string[] studyInstanceUIDs);
    }
}
