namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser
{
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.mc.com/wsBrowser/")]
    public class dtoPatientReportResult
    {
        
        private dtoPatientReport[] dtoPatientReportListField;
        
        private int reportCountField;
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=0)]
        public dtoPatientReport[] dtoPatientReportList
        {
            get
            {
                return this.dtoPatientReportListField;
            }
            set
            {
                this.dtoPatientReportListField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ReportCount
        {
            get
            {
                return this.reportCountField;
            }
            set
            {
                this.reportCountField = value;
            }
        }
    }
}
