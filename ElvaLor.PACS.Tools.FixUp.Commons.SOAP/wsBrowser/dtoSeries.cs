namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser
{


    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.mc.com/wsBrowser/")]
    public class dtoSeries
    {

        private dtoImage[] imageListField;

        private dtoVolume[] volumeListField;

        private int seriesKeyField;

        private string seriesInstanceUIDField;

        private int seriesNumberField;

        private string seriesDescriptionField;

        private string modalityField;

        private int noImagesField;

        private int noTotalImagesField;

        private string bodyPartField;

        private string performingPhysiciansNameField;

        private string sOPClassUIDField;

        private string perfProcStepIDField;

        private int seriesDateField;

        private System.DateTime seriesTimeField;

        private string stationNameField;

        private int reportStatusField;

        private int rebuildStatusField;

        private int viewableField;

        private int maxImageNumberField;

        private int imageCountField;

        private int volumeCountField;

        [System.Xml.Serialization.XmlArrayAttribute(Order = 0)]
        public dtoImage[] ImageList
        {
            get
            {
                return this.imageListField;
            }
            set
            {
                this.imageListField = value;
            }
        }

        [System.Xml.Serialization.XmlArrayAttribute(Order = 1)]
        public dtoVolume[] VolumeList
        {
            get
            {
                return this.volumeListField;
            }
            set
            {
                this.volumeListField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SeriesKey
        {
            get
            {
                return this.seriesKeyField;
            }
            set
            {
                this.seriesKeyField = value;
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
        public int SeriesNumber
        {
            get
            {
                return this.seriesNumberField;
            }
            set
            {
                this.seriesNumberField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SeriesDescription
        {
            get
            {
                return this.seriesDescriptionField;
            }
            set
            {
                this.seriesDescriptionField = value;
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
        public int NoImages
        {
            get
            {
                return this.noImagesField;
            }
            set
            {
                this.noImagesField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int NoTotalImages
        {
            get
            {
                return this.noTotalImagesField;
            }
            set
            {
                this.noTotalImagesField = value;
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
        public string PerformingPhysiciansName
        {
            get
            {
                return this.performingPhysiciansNameField;
            }
            set
            {
                this.performingPhysiciansNameField = value;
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
        public string PerfProcStepID
        {
            get
            {
                return this.perfProcStepIDField;
            }
            set
            {
                this.perfProcStepIDField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int SeriesDate
        {
            get
            {
                return this.seriesDateField;
            }
            set
            {
                this.seriesDateField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime SeriesTime
        {
            get
            {
                return this.seriesTimeField;
            }
            set
            {
                this.seriesTimeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StationName
        {
            get
            {
                return this.stationNameField;
            }
            set
            {
                this.stationNameField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int ReportStatus
        {
            get
            {
                return this.reportStatusField;
            }
            set
            {
                this.reportStatusField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int RebuildStatus
        {
            get
            {
                return this.rebuildStatusField;
            }
            set
            {
                this.rebuildStatusField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int Viewable
        {
            get
            {
                return this.viewableField;
            }
            set
            {
                this.viewableField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int MaxImageNumber
        {
            get
            {
                return this.maxImageNumberField;
            }
            set
            {
                this.maxImageNumberField = value;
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
        public int VolumeCount
        {
            get
            {
                return this.volumeCountField;
            }
            set
            {
                this.volumeCountField = value;
            }
        }
    }
}
