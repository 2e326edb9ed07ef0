namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser
{
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsBrowser/")]
    public class dtoSeriesQuery
    {
        
        private string loginNameField;
        
        private int studyKeyField;
        
        private string seriesInstanceUIDField;
        
        private string imageFilterField;
        
        private bool returnVolumeDataField;
        
        private bool returnImageDataField;
        
        private int rejectedImageModeField;
        
        private int volFormatField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LoginName
        {
            get
            {
                return this.loginNameField;
            }
            set
            {
                this.loginNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int StudyKey
        {
            get
            {
                return this.studyKeyField;
            }
            set
            {
                this.studyKeyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SeriesInstanceUID
        {
            get
            {
                return this.seriesInstanceUIDField;
            }
            set
            {
                this.seriesInstanceUIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ImageFilter
        {
            get
            {
                return this.imageFilterField;
            }
            set
            {
                this.imageFilterField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ReturnVolumeData
        {
            get
            {
                return this.returnVolumeDataField;
            }
            set
            {
                this.returnVolumeDataField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ReturnImageData
        {
            get
            {
                return this.returnImageDataField;
            }
            set
            {
                this.returnImageDataField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RejectedImageMode
        {
            get
            {
                return this.rejectedImageModeField;
            }
            set
            {
                this.rejectedImageModeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int VolFormat
        {
            get
            {
                return this.volFormatField;
            }
            set
            {
                this.volFormatField = value;
            }
        }
    }
}
