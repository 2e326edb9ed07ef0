namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsStore {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.imaging-vendor.example/wsStore/")]
    public enum enEntityType {
        
        Patient,
        
        Study,
        
        Series,
        
        Volume,
        
        Image,
    }
}
