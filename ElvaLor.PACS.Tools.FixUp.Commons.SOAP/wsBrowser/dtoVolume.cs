namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser
{


    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.mc.com/wsBrowser/")]
    public class dtoVolume
    {

        private string[] seriesUIDListField;

        private int volumeKeyField;

        private int imageCountField;

        private int rejectedField;

        private string fileNameField;

        private int sizeOnDiskMBField;

        private int volumeIDField;

        private int formatField;

        [System.Xml.Serialization.XmlArrayAttribute(Order = 0)]
        public string[] SeriesUIDList
        {
            get
            {
                return this.seriesUIDListField;
            }
            set
            {
                this.seriesUIDListField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int VolumeKey
        {
            get
            {
                return this.volumeKeyField;
            }
            set
            {
                this.volumeKeyField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ImageCount
        {
            get
            {
                return this.imageCountField;
            }
            set
            {
                this.imageCountField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Rejected
        {
            get
            {
                return this.rejectedField;
            }
            set
            {
                this.rejectedField = value;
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

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SizeOnDiskMB
        {
            get
            {
                return this.sizeOnDiskMBField;
            }
            set
            {
                this.sizeOnDiskMBField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int VolumeID
        {
            get
            {
                return this.volumeIDField;
            }
            set
            {
                this.volumeIDField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Format
        {
            get
            {
                return this.formatField;
            }
            set
            {
                this.formatField = value;
            }
        }
    }
}
