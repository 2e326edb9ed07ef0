namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser
{


    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.mc.com/wsBrowser/")]
    public class ImportEntry
    {

        private TagValue[] tagValuesField;

        [System.Xml.Serialization.XmlArrayAttribute(Order = 0)]
        public TagValue[] TagValues
        {
            get
            {
                return this.tagValuesField;
            }
            set
            {
                this.tagValuesField = value;
            }
        }
    }
}
