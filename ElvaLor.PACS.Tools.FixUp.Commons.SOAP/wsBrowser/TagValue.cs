namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser
{


    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.mc.com/wsBrowser/")]
    public class TagValue
    {

        private ushort groupField;

        private ushort elementField;

        private string valueField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ushort Group
        {
            get
            {
                return this.groupField;
            }
            set
            {
                this.groupField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public ushort Element
        {
            get
            {
                return this.elementField;
            }
            set
            {
                this.elementField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value
        {
            get
            {
                return this.valueField;
            }
            set
            {
                this.valueField = value;
            }
        }
    }
}
