namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser {
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsBrowser/")]
    public partial class dtoStudyQuery {
        
        private string[] mandatoryLabelsField;
        
        private string[] excludedLabelsField;
        
        private string[] commonLabelsField;
        
        private int countField;
        
        private string loginNameField;
        
        private int studyFromField;
        
        private int studyToField;
        
        private int studyTimeFromField;
        
        private int studyTimeToField;
        
        private string modalityField;
        
        private string seriesInstanceUIDField;
        
        private string seriesDescriptionField;
        
        private string seriesNumberField;
        
        private string stationNameField;
        
        private string patientNameField;
        
        private string patientIDField;
        
        private string issuerOfPatientIDField;
        
        private string studyIDField;
        
        private string studyDescriptionField;
        
        private string studyInstanceUIDField;
        
        private string bodyPartField;
        
        private string accessionNumberField;
        
        private string requestedProcedureIDField;
        
        private string patientCommentsField;
        
        private string referringPhysiciansNameField;
        
        private string performingPhysiciansNameField;
        
        private string readingPhysicianField;
        
        private string patientLocationField;
        
        private string institutionNameField;
        
        private string patientSexField;
        
        private int birthFromField;
        
        private int birthToField;
        
        private int insertionFromField;

        private System.DateTime insertionDateTimeFromField;
        
        private int insertionToField;
        
        private System.DateTime insertionDateTimeToField;
        
        private string qCStatusField;
        
        private string interpretationStatusField;
        
        private string interpretationPriorityField;
        
        private string onlineStateField;
        
        private string archiveProtectionField;
        
        private string archiveStateField;
        
        private string deleteProtectionField;
        
        private string groupsField;
        
        private string accessTokenField;
        
        private string orderingDepartmentField;
        
        private string orderControlField;
        
        private string orderStatusField;
        
        private string hasMatchingOrderField;
        
        private string custom1Field;
        
        private string custom2Field;
        
        private string custom3Field;
        
        private bool includeStudiesFromMappedPatientIDsField;
        
        private bool completeStudyOnlyField;
        
        private bool bodyPartsInStudyWantedField;
        
        private uint queryFlagsField;
        
        private StudySortCriterions sortCriterionField;
        
        private SortOrders sortOrderField;
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=0)]
        public string[] MandatoryLabels {
            get {
                return this.mandatoryLabelsField;
            }
            set {
                this.mandatoryLabelsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=1)]
        public string[] ExcludedLabels {
            get {
                return this.excludedLabelsField;
            }
            set {
                this.excludedLabelsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=2)]
        public string[] CommonLabels {
            get {
                return this.commonLabelsField;
            }
            set {
                this.commonLabelsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Count {
            get {
                return this.countField;
            }
            set {
                this.countField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LoginName {
            get {
                return this.loginNameField;
            }
            set {
                this.loginNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int StudyFrom {
            get {
                return this.studyFromField;
            }
            set {
                this.studyFromField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int StudyTo {
            get {
                return this.studyToField;
            }
            set {
                this.studyToField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int StudyTimeFrom {
            get {
                return this.studyTimeFromField;
            }
            set {
                this.studyTimeFromField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int StudyTimeTo {
            get {
                return this.studyTimeToField;
            }
            set {
                this.studyTimeToField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Modality {
            get {
                return this.modalityField;
            }
            set {
                this.modalityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SeriesInstanceUID {
            get {
                return this.seriesInstanceUIDField;
            }
            set {
                this.seriesInstanceUIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SeriesDescription {
            get {
                return this.seriesDescriptionField;
            }
            set {
                this.seriesDescriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SeriesNumber {
            get {
                return this.seriesNumberField;
            }
            set {
                this.seriesNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StationName {
            get {
                return this.stationNameField;
            }
            set {
                this.stationNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PatientName {
            get {
                return this.patientNameField;
            }
            set {
                this.patientNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PatientID {
            get {
                return this.patientIDField;
            }
            set {
                this.patientIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IssuerOfPatientID {
            get {
                return this.issuerOfPatientIDField;
            }
            set {
                this.issuerOfPatientIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StudyID {
            get {
                return this.studyIDField;
            }
            set {
                this.studyIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StudyDescription {
            get {
                return this.studyDescriptionField;
            }
            set {
                this.studyDescriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StudyInstanceUID {
            get {
                return this.studyInstanceUIDField;
            }
            set {
                this.studyInstanceUIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BodyPart {
            get {
                return this.bodyPartField;
            }
            set {
                this.bodyPartField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AccessionNumber {
            get {
                return this.accessionNumberField;
            }
            set {
                this.accessionNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RequestedProcedureID {
            get {
                return this.requestedProcedureIDField;
            }
            set {
                this.requestedProcedureIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PatientComments {
            get {
                return this.patientCommentsField;
            }
            set {
                this.patientCommentsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ReferringPhysiciansName {
            get {
                return this.referringPhysiciansNameField;
            }
            set {
                this.referringPhysiciansNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PerformingPhysiciansName {
            get {
                return this.performingPhysiciansNameField;
            }
            set {
                this.performingPhysiciansNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ReadingPhysician {
            get {
                return this.readingPhysicianField;
            }
            set {
                this.readingPhysicianField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PatientLocation {
            get {
                return this.patientLocationField;
            }
            set {
                this.patientLocationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string InstitutionName {
            get {
                return this.institutionNameField;
            }
            set {
                this.institutionNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PatientSex {
            get {
                return this.patientSexField;
            }
            set {
                this.patientSexField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int BirthFrom {
            get {
                return this.birthFromField;
            }
            set {
                this.birthFromField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int BirthTo {
            get {
                return this.birthToField;
            }
            set {
                this.birthToField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int InsertionFrom {
            get {
                return this.insertionFromField;
            }
            set {
                this.insertionFromField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime InsertionDateTimeFrom {
            get {
                return this.insertionDateTimeFromField;
            }
            set {
                this.insertionDateTimeFromField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int InsertionTo {
            get {
                return this.insertionToField;
            }
            set {
                this.insertionToField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime InsertionDateTimeTo {
            get {
                return this.insertionDateTimeToField;
            }
            set {
                this.insertionDateTimeToField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string QCStatus {
            get {
                return this.qCStatusField;
            }
            set {
                this.qCStatusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string InterpretationStatus {
            get {
                return this.interpretationStatusField;
            }
            set {
                this.interpretationStatusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string InterpretationPriority {
            get {
                return this.interpretationPriorityField;
            }
            set {
                this.interpretationPriorityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OnlineState {
            get {
                return this.onlineStateField;
            }
            set {
                this.onlineStateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ArchiveProtection {
            get {
                return this.archiveProtectionField;
            }
            set {
                this.archiveProtectionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ArchiveState {
            get {
                return this.archiveStateField;
            }
            set {
                this.archiveStateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DeleteProtection {
            get {
                return this.deleteProtectionField;
            }
            set {
                this.deleteProtectionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Groups {
            get {
                return this.groupsField;
            }
            set {
                this.groupsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AccessToken {
            get {
                return this.accessTokenField;
            }
            set {
                this.accessTokenField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OrderingDepartment {
            get {
                return this.orderingDepartmentField;
            }
            set {
                this.orderingDepartmentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OrderControl {
            get {
                return this.orderControlField;
            }
            set {
                this.orderControlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OrderStatus {
            get {
                return this.orderStatusField;
            }
            set {
                this.orderStatusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string HasMatchingOrder {
            get {
                return this.hasMatchingOrderField;
            }
            set {
                this.hasMatchingOrderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Custom1 {
            get {
                return this.custom1Field;
            }
            set {
                this.custom1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Custom2 {
            get {
                return this.custom2Field;
            }
            set {
                this.custom2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Custom3 {
            get {
                return this.custom3Field;
            }
            set {
                this.custom3Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool IncludeStudiesFromMappedPatientIDs {
            get {
                return this.includeStudiesFromMappedPatientIDsField;
            }
            set {
                this.includeStudiesFromMappedPatientIDsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool CompleteStudyOnly {
            get {
                return this.completeStudyOnlyField;
            }
            set {
                this.completeStudyOnlyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool BodyPartsInStudyWanted {
            get {
                return this.bodyPartsInStudyWantedField;
            }
            set {
                this.bodyPartsInStudyWantedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public uint QueryFlags {
            get {
                return this.queryFlagsField;
            }
            set {
                this.queryFlagsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public StudySortCriterions SortCriterion {
            get {
                return this.sortCriterionField;
            }
            set {
                this.sortCriterionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SortOrders SortOrder {
            get {
                return this.sortOrderField;
            }
            set {
                this.sortOrderField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsBrowser/")]
    public partial class dtoImagePaths {
        
        private System.Xml.XmlElement[] anyField;
        
        private long imageKeyField;
        
        private string sOPInstanceUIDField;
        
        private long archiveLocatorField;
        
        private string levelAPathField;
        
        private string levelAFileField;
        
        private int levelAVolumeIdField;
        
        private string levelBPathField;
        
        private string levelBFileField;
        
        private int levelBVolumeIdField;
        
        private string archivePathField;
        
        private string archiveFileField;
        
        private int archiveVolumeIdField;

        private System.DateTime insertionDateField;
        
        [System.Xml.Serialization.XmlAnyElementAttribute(Order=0)]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long ImageKey {
            get {
                return this.imageKeyField;
            }
            set {
                this.imageKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SOPInstanceUID {
            get {
                return this.sOPInstanceUIDField;
            }
            set {
                this.sOPInstanceUIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long ArchiveLocator {
            get {
                return this.archiveLocatorField;
            }
            set {
                this.archiveLocatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LevelAPath {
            get {
                return this.levelAPathField;
            }
            set {
                this.levelAPathField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LevelAFile {
            get {
                return this.levelAFileField;
            }
            set {
                this.levelAFileField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int LevelAVolumeId {
            get {
                return this.levelAVolumeIdField;
            }
            set {
                this.levelAVolumeIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LevelBPath {
            get {
                return this.levelBPathField;
            }
            set {
                this.levelBPathField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LevelBFile {
            get {
                return this.levelBFileField;
            }
            set {
                this.levelBFileField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int LevelBVolumeId {
            get {
                return this.levelBVolumeIdField;
            }
            set {
                this.levelBVolumeIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ArchivePath {
            get {
                return this.archivePathField;
            }
            set {
                this.archivePathField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ArchiveFile {
            get {
                return this.archiveFileField;
            }
            set {
                this.archiveFileField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ArchiveVolumeId {
            get {
                return this.archiveVolumeIdField;
            }
            set {
                this.archiveVolumeIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime InsertionDate {
            get {
                return this.insertionDateField;
            }
            set {
                this.insertionDateField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsBrowser/")]
    public partial class dtoRISOrder {
        
        private System.Xml.XmlElement[] anyField;
        
        private int rISOrderKeyField;
        
        private int rISPatientKeyField;
        
        private string issuerOfPatientIDField;
        
        private string patientNameField;
        
        private string patientIDField;
        
        private int patientBirthDateField;
        
        private string patientSexField;
        
        private string patientLocationField;

        private System.DateTime patientModificationTimeField;
        
        private string custom1Field;
        
        private string custom2Field;
        
        private string custom3Field;
        
        private string studyInstanceUIDField;
        
        private string accessionNumberField;
        
        private string requestedProcedureIDField;
        
        private string procedureCodeField;
        
        private string scheduledProcedureStepIDField;
        
        private string referringPhysiciansNameField;
        
        private string attendingPhysiciansNameField;
        
        private string ambulatoryStatusField;
        
        private string visitNumberField;
        
        private string orderControlField;
        
        private string orderStatusField;
        
        private string orderingProviderField;
        
        private string orderingDepartmentField;
        
        private string enteringOrganizationField;
        
        private string placerOrderNumberField;
        
        private string fillerOrderNumberField;
        
        private string universalServiceIDField;
        
        private string priorityField;
        
        private string modalityField;
        
        private string reasonForStudyField;
        
        private int assignedField;

        private System.DateTime orderModificationTimeField;

        private System.DateTime studyDateField;
        
        private string bodyPartField;
        
        [System.Xml.Serialization.XmlAnyElementAttribute(Order=0)]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RISOrderKey {
            get {
                return this.rISOrderKeyField;
            }
            set {
                this.rISOrderKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RISPatientKey {
            get {
                return this.rISPatientKeyField;
            }
            set {
                this.rISPatientKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IssuerOfPatientID {
            get {
                return this.issuerOfPatientIDField;
            }
            set {
                this.issuerOfPatientIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PatientName {
            get {
                return this.patientNameField;
            }
            set {
                this.patientNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PatientID {
            get {
                return this.patientIDField;
            }
            set {
                this.patientIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int PatientBirthDate {
            get {
                return this.patientBirthDateField;
            }
            set {
                this.patientBirthDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PatientSex {
            get {
                return this.patientSexField;
            }
            set {
                this.patientSexField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PatientLocation {
            get {
                return this.patientLocationField;
            }
            set {
                this.patientLocationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime PatientModificationTime {
            get {
                return this.patientModificationTimeField;
            }
            set {
                this.patientModificationTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Custom1 {
            get {
                return this.custom1Field;
            }
            set {
                this.custom1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Custom2 {
            get {
                return this.custom2Field;
            }
            set {
                this.custom2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Custom3 {
            get {
                return this.custom3Field;
            }
            set {
                this.custom3Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StudyInstanceUID {
            get {
                return this.studyInstanceUIDField;
            }
            set {
                this.studyInstanceUIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AccessionNumber {
            get {
                return this.accessionNumberField;
            }
            set {
                this.accessionNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RequestedProcedureID {
            get {
                return this.requestedProcedureIDField;
            }
            set {
                this.requestedProcedureIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ProcedureCode {
            get {
                return this.procedureCodeField;
            }
            set {
                this.procedureCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ScheduledProcedureStepID {
            get {
                return this.scheduledProcedureStepIDField;
            }
            set {
                this.scheduledProcedureStepIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ReferringPhysiciansName {
            get {
                return this.referringPhysiciansNameField;
            }
            set {
                this.referringPhysiciansNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AttendingPhysiciansName {
            get {
                return this.attendingPhysiciansNameField;
            }
            set {
                this.attendingPhysiciansNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AmbulatoryStatus {
            get {
                return this.ambulatoryStatusField;
            }
            set {
                this.ambulatoryStatusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string VisitNumber {
            get {
                return this.visitNumberField;
            }
            set {
                this.visitNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OrderControl {
            get {
                return this.orderControlField;
            }
            set {
                this.orderControlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OrderStatus {
            get {
                return this.orderStatusField;
            }
            set {
                this.orderStatusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OrderingProvider {
            get {
                return this.orderingProviderField;
            }
            set {
                this.orderingProviderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OrderingDepartment {
            get {
                return this.orderingDepartmentField;
            }
            set {
                this.orderingDepartmentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EnteringOrganization {
            get {
                return this.enteringOrganizationField;
            }
            set {
                this.enteringOrganizationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PlacerOrderNumber {
            get {
                return this.placerOrderNumberField;
            }
            set {
                this.placerOrderNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FillerOrderNumber {
            get {
                return this.fillerOrderNumberField;
            }
            set {
                this.fillerOrderNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UniversalServiceID {
            get {
                return this.universalServiceIDField;
            }
            set {
                this.universalServiceIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Priority {
            get {
                return this.priorityField;
            }
            set {
                this.priorityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Modality {
            get {
                return this.modalityField;
            }
            set {
                this.modalityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ReasonForStudy {
            get {
                return this.reasonForStudyField;
            }
            set {
                this.reasonForStudyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Assigned {
            get {
                return this.assignedField;
            }
            set {
                this.assignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime OrderModificationTime {
            get {
                return this.orderModificationTimeField;
            }
            set {
                this.orderModificationTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime StudyDate {
            get {
                return this.studyDateField;
            }
            set {
                this.studyDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BodyPart {
            get {
                return this.bodyPartField;
            }
            set {
                this.bodyPartField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsBrowser/")]
    public partial class dtoRISOrderQueryResult {
        
        private dtoRISOrder[] dtoRISOrderListField;
        
        private System.Xml.XmlElement[] anyField;
        
        private int rISOrderCountField;
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=0)]
        public dtoRISOrder[] dtoRISOrderList {
            get {
                return this.dtoRISOrderListField;
            }
            set {
                this.dtoRISOrderListField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAnyElementAttribute(Order=1)]
        public System.Xml.XmlElement[] Any {
            get {
                return this.anyField;
            }
            set {
                this.anyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RISOrderCount {
            get {
                return this.rISOrderCountField;
            }
            set {
                this.rISOrderCountField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="IsSeriesInConverterQueue", WrapperNamespace="http://www.mc.com/wsBrowser/", IsWrapped=true)]
    public partial class IsSeriesInConverterQueueRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.mc.com/wsBrowser/", Order=0)]
        public string SeriesInstanceUID;
        
        public IsSeriesInConverterQueueRequest() {
        }
        
        public IsSeriesInConverterQueueRequest(string SeriesInstanceUID) {
            this.SeriesInstanceUID = SeriesInstanceUID;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="IsSeriesInConverterQueueResponse", WrapperNamespace="http://www.mc.com/wsBrowser/", IsWrapped=true)]
    public partial class IsSeriesInConverterQueueResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.mc.com/wsBrowser/", Order=0)]
        public bool IsSeriesInConverterQueueResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.mc.com/wsBrowser/", Order=1)]
        public int Progress;
        
        public IsSeriesInConverterQueueResponse() {
        }
        
        public IsSeriesInConverterQueueResponse(bool IsSeriesInConverterQueueResult, int Progress) {
            this.IsSeriesInConverterQueueResult = IsSeriesInConverterQueueResult;
            this.Progress = Progress;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetArchivingState", WrapperNamespace="http://www.mc.com/wsBrowser/", IsWrapped=true)]
    public partial class GetArchivingStateRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.mc.com/wsBrowser/", Order=0)]
        public int inStudyKey;
        
        public GetArchivingStateRequest() {
        }
        
        public GetArchivingStateRequest(int inStudyKey) {
            this.inStudyKey = inStudyKey;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetArchivingStateResponse", WrapperNamespace="http://www.mc.com/wsBrowser/", IsWrapped=true)]
    public partial class GetArchivingStateResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.mc.com/wsBrowser/", Order=0)]
        public bool GetArchivingStateResult;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.mc.com/wsBrowser/", Order=1)]
        public int ioOnlineState;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.mc.com/wsBrowser/", Order=2)]
        public int ioArchiveState;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.mc.com/wsBrowser/", Order=3)]
        public bool ioMigrate;
        
        public GetArchivingStateResponse() {
        }
        
        public GetArchivingStateResponse(bool GetArchivingStateResult, int ioOnlineState, int ioArchiveState, bool ioMigrate) {
            this.GetArchivingStateResult = GetArchivingStateResult;
            this.ioOnlineState = ioOnlineState;
            this.ioArchiveState = ioArchiveState;
            this.ioMigrate = ioMigrate;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPatientNames", WrapperNamespace="http://www.mc.com/wsBrowser/", IsWrapped=true)]
    public partial class GetPatientNamesRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.mc.com/wsBrowser/", Order=0)]
        public string[] arrStudyInstanceUIDs;
        
        public GetPatientNamesRequest() {
        }
        
        public GetPatientNamesRequest(string[] arrStudyInstanceUIDs) {
            this.arrStudyInstanceUIDs = arrStudyInstanceUIDs;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetPatientNamesResponse", WrapperNamespace="http://www.mc.com/wsBrowser/", IsWrapped=true)]
    public partial class GetPatientNamesResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.mc.com/wsBrowser/", Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("ArrayOfString")]
        [System.Xml.Serialization.XmlArrayItemAttribute(NestingLevel=1)]
        public string[][] GetPatientNamesResult;
        
        public GetPatientNamesResponse() {
        }
        
        public GetPatientNamesResponse(string[][] GetPatientNamesResult) {
            this.GetPatientNamesResult = GetPatientNamesResult;
        }
    }
}
