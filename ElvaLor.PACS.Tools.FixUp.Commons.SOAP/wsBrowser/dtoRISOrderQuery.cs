namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser
{
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsBrowser/")]
    public class dtoRISOrderQuery
    {
        private int maxCountField;
        
        private int assignedField;
        
        private string issuerOfPatientIDField;
        
        private string patientNameField;
        
        private string patientIDField;
        
        private int birthFromField;
        
        private int birthToField;
        
        private string sexField;
        
        private string patientLocationField;
        
        private string orderStatusField;
        
        private string accessionNumberField;
        
        private string referringPhysiciansNameField;
        
        private string modalityField;
        
        private string requestedProcedureIDField;
        
        private string procedureCodeField;
        
        private string scheduledProcedureStepIDField;
        
        private string attendingPhysiciansNameField;
        
        private string ambulatoryStatusField;
        
        private string visitNumberField;
        
        private string orderControlField;
        
        private string orderingProviderField;
        
        private string orderingDepartmentField;
        
        private string enteringOrganizationField;
        
        private string placerOrderNumberField;
        
        private string fillerOrderNumberField;
        
        private string universalServiceIDField;
        
        private string priorityField;
        
        private string reasonForStudyField;
        
        private int orderInsertionFromField;
        
        private int orderInsertionToField;
        
        private System.DateTime orderInsertionDateTimeFromField;
        
        private System.DateTime orderInsertionDateTimeToField;
        
        private int studyDateFromField;
        
        private int studyDateToField;
        
        private int studyTimeFromField;
        
        private int studyTimeToField;
        
        private string bodyPartField;
        
        private string studyInstanceUIDField;
        
        private string custom1Field;
        
        private string custom2Field;
        
        private string custom3Field;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaxCount
        {
            get
            {
                return this.maxCountField;
            }
            set
            {
                this.maxCountField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Assigned
        {
            get
            {
                return this.assignedField;
            }
            set
            {
                this.assignedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string IssuerOfPatientID
        {
            get
            {
                return this.issuerOfPatientIDField;
            }
            set
            {
                this.issuerOfPatientIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PatientName
        {
            get
            {
                return this.patientNameField;
            }
            set
            {
                this.patientNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PatientID
        {
            get
            {
                return this.patientIDField;
            }
            set
            {
                this.patientIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int BirthFrom
        {
            get
            {
                return this.birthFromField;
            }
            set
            {
                this.birthFromField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int BirthTo
        {
            get
            {
                return this.birthToField;
            }
            set
            {
                this.birthToField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Sex
        {
            get
            {
                return this.sexField;
            }
            set
            {
                this.sexField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PatientLocation
        {
            get
            {
                return this.patientLocationField;
            }
            set
            {
                this.patientLocationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OrderStatus
        {
            get
            {
                return this.orderStatusField;
            }
            set
            {
                this.orderStatusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AccessionNumber
        {
            get
            {
                return this.accessionNumberField;
            }
            set
            {
                this.accessionNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ReferringPhysiciansName
        {
            get
            {
                return this.referringPhysiciansNameField;
            }
            set
            {
                this.referringPhysiciansNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Modality
        {
            get
            {
                return this.modalityField;
            }
            set
            {
                this.modalityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string RequestedProcedureID
        {
            get
            {
                return this.requestedProcedureIDField;
            }
            set
            {
                this.requestedProcedureIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ProcedureCode
        {
            get
            {
                return this.procedureCodeField;
            }
            set
            {
                this.procedureCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ScheduledProcedureStepID
        {
            get
            {
                return this.scheduledProcedureStepIDField;
            }
            set
            {
                this.scheduledProcedureStepIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AttendingPhysiciansName
        {
            get
            {
                return this.attendingPhysiciansNameField;
            }
            set
            {
                this.attendingPhysiciansNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AmbulatoryStatus
        {
            get
            {
                return this.ambulatoryStatusField;
            }
            set
            {
                this.ambulatoryStatusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string VisitNumber
        {
            get
            {
                return this.visitNumberField;
            }
            set
            {
                this.visitNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OrderControl
        {
            get
            {
                return this.orderControlField;
            }
            set
            {
                this.orderControlField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OrderingProvider
        {
            get
            {
                return this.orderingProviderField;
            }
            set
            {
                this.orderingProviderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OrderingDepartment
        {
            get
            {
                return this.orderingDepartmentField;
            }
            set
            {
                this.orderingDepartmentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EnteringOrganization
        {
            get
            {
                return this.enteringOrganizationField;
            }
            set
            {
                this.enteringOrganizationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PlacerOrderNumber
        {
            get
            {
                return this.placerOrderNumberField;
            }
            set
            {
                this.placerOrderNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FillerOrderNumber
        {
            get
            {
                return this.fillerOrderNumberField;
            }
            set
            {
                this.fillerOrderNumberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UniversalServiceID
        {
            get
            {
                return this.universalServiceIDField;
            }
            set
            {
                this.universalServiceIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Priority
        {
            get
            {
                return this.priorityField;
            }
            set
            {
                this.priorityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ReasonForStudy
        {
            get
            {
                return this.reasonForStudyField;
            }
            set
            {
                this.reasonForStudyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int OrderInsertionFrom
        {
            get
            {
                return this.orderInsertionFromField;
            }
            set
            {
                this.orderInsertionFromField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int OrderInsertionTo
        {
            get
            {
                return this.orderInsertionToField;
            }
            set
            {
                this.orderInsertionToField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime OrderInsertionDateTimeFrom
        {
            get
            {
                return this.orderInsertionDateTimeFromField;
            }
            set
            {
                this.orderInsertionDateTimeFromField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime OrderInsertionDateTimeTo
        {
            get
            {
                return this.orderInsertionDateTimeToField;
            }
            set
            {
                this.orderInsertionDateTimeToField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int StudyDateFrom
        {
            get
            {
                return this.studyDateFromField;
            }
            set
            {
                this.studyDateFromField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int StudyDateTo
        {
            get
            {
                return this.studyDateToField;
            }
            set
            {
                this.studyDateToField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int StudyTimeFrom
        {
            get
            {
                return this.studyTimeFromField;
            }
            set
            {
                this.studyTimeFromField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int StudyTimeTo
        {
            get
            {
                return this.studyTimeToField;
            }
            set
            {
                this.studyTimeToField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BodyPart
        {
            get
            {
                return this.bodyPartField;
            }
            set
            {
                this.bodyPartField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StudyInstanceUID
        {
            get
            {
                return this.studyInstanceUIDField;
            }
            set
            {
                this.studyInstanceUIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Custom1
        {
            get
            {
                return this.custom1Field;
            }
            set
            {
                this.custom1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Custom2
        {
            get
            {
                return this.custom2Field;
            }
            set
            {
                this.custom2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Custom3
        {
            get
            {
                return this.custom3Field;
            }
            set
            {
                this.custom3Field = value;
            }
        }
    }
}
