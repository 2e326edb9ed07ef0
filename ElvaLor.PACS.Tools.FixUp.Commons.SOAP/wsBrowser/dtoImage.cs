namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser
{


    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.mc.com/wsBrowser/")]
    public class dtoImage
    {

        private long imageKeyField;

        private string levelAPathField;

        private string levelAFileField;

        private int levelAVolumeIdField;

        private string sOPInstanceUIDField;

        private string sOPClassUIDField;

        private bool inVolumeField;

        private int rejectedField;

        private System.DateTime imageTimeField;

        private int imageDateField;

        private int imageNumberField;

        private int numberOfFramesField;

        private int rowsField;

        private int columnsField;

        private int volumeKeyField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public long ImageKey
        {
            get
            {
                return this.imageKeyField;
            }
            set
            {
                this.imageKeyField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LevelAPath
        {
            get
            {
                return this.levelAPathField;
            }
            set
            {
                this.levelAPathField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LevelAFile
        {
            get
            {
                return this.levelAFileField;
            }
            set
            {
                this.levelAFileField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int LevelAVolumeId
        {
            get
            {
                return this.levelAVolumeIdField;
            }
            set
            {
                this.levelAVolumeIdField = value;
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

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool InVolume
        {
            get
            {
                return this.inVolumeField;
            }
            set
            {
                this.inVolumeField = value;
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
        public System.DateTime ImageTime
        {
            get
            {
                return this.imageTimeField;
            }
            set
            {
                this.imageTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ImageDate
        {
            get
            {
                return this.imageDateField;
            }
            set
            {
                this.imageDateField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ImageNumber
        {
            get
            {
                return this.imageNumberField;
            }
            set
            {
                this.imageNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NumberOfFrames
        {
            get
            {
                return this.numberOfFramesField;
            }
            set
            {
                this.numberOfFramesField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Rows
        {
            get
            {
                return this.rowsField;
            }
            set
            {
                this.rowsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Columns
        {
            get
            {
                return this.columnsField;
            }
            set
            {
                this.columnsField = value;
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
    }
}
