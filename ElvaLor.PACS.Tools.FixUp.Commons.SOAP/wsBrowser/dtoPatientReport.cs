namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser
{
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsBrowser/")]
    public class dtoPatientReport
    {
        
        private string filePathField;
        
        private int volumeIdField;
        
        private System.DateTime insertionDateField;
        
        private string studyInstanceUIDField;
        
        private int studyDateField;
        
        private System.DateTime studyTimeField;
        
        private string studyDescriptionField;
        
        private string modalitiesInStudyField;
        
        private string sOPInstanceUIDField;
        
        private string sOPClassUIDField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FilePath
        {
            get
            {
                return this.filePathField;
            }
            set
            {
                this.filePathField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int VolumeId
        {
            get
            {
                return this.volumeIdField;
            }
            set
            {
                this.volumeIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime InsertionDate
        {
            get
            {
                return this.insertionDateField;
            }
            set
            {
                this.insertionDateField = value;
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
        public int StudyDate
        {
            get
            {
                return this.studyDateField;
            }
            set
            {
                this.studyDateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime StudyTime
        {
            get
            {
                return this.studyTimeField;
            }
            set
            {
                this.studyTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StudyDescription
        {
            get
            {
                return this.studyDescriptionField;
            }
            set
            {
                this.studyDescriptionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ModalitiesInStudy
        {
            get
            {
                return this.modalitiesInStudyField;
            }
            set
            {
                this.modalitiesInStudyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SOPInstanceUID
        {
            get
            {
                return this.sOPInstanceUIDField;
            }
            set
            {
                this.sOPInstanceUIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SOPClassUID
        {
            get
            {
                return this.sOPClassUIDField;
            }
            set
            {
                this.sOPClassUIDField = value;
            }
        }
    }
}
