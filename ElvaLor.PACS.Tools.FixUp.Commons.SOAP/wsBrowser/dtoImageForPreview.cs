namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser
{
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsBrowser/")]
    public class dtoImageForPreview
    {
        
        private int studyKeyField;
        
        private string fileNameField;
        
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
        public string FileName
        {
            get
            {
                return this.fileNameField;
            }
            set
            {
                this.fileNameField = value;
            }
        }
    }
}
