namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsBrowser
{


    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.mc.com/wsBrowser/")]
    public class dtoSeriesQueryResult
    {
        private dtoSeries[] dtoSeriesListField;

        private int studyKeyField;

        private int seriesCountField;

        [System.Xml.Serialization.XmlArrayAttribute(Order = 0)]
        public dtoSeries[] dtoSeriesList
        {
            get
            {
                return this.dtoSeriesListField;
            }
            set
            {
                this.dtoSeriesListField = value;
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
        public int SeriesCount
        {
            get
            {
                return this.seriesCountField;
            }
            set
            {
                this.seriesCountField = value;
            }
        }
    }
}
