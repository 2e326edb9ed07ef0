namespace ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsSession {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.imaging-vendor.example/wsClientSession/")]
    public enum enumChangePasswordResult {
        
        CHANGEPASSWORD_INTERNAL_ERROR,
        
        CHANGEPASSWORD_OK,
        
        CHANGEPASSWORD_USER_DOES_NOT_EXIST,
        
        CHANGEPASSWORD_AUTHENTICATION_ERROR,
        
        CHANGEPASSWORD_AD_LOGIN_DISABLED,
        
        CHANGEPASSWORD_AD_INTERNAL_ERROR,
        
        CHANGEPASSWORD_AD_AUTHENTICATION_ERROR,
        
        CHANGEPASSWORD_AD_POLICY_NOT_FULFILLED,
        
        CHANGEPASSWORD_AD_CONSTRAINT_VIOLATION,
        
        CHANGEPASSWORD_AD_OK,
        
        CHANGEPASSWORD_INVALID_LENGTH,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.imaging-vendor.example/wsClientSession/", ConfigurationName="ElvaLor.PACS.Tools.FixUp.Commons.SOAP.wsSession.wsSessionServiceSoap")]
    public interface wsSessionServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsClientSession/Launch3DSession", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoLaunch3DSessionResult Launch3DSession(dtoLaunch3DSession a_dtoLaunch3DSession);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsClientSession/Launch3DSession", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoLaunch3DSessionResult> Launch3DSessionAsync(dtoLaunch3DSession a_dtoLaunch3DSession);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsClientSession/CheckAdminLogin", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        int CheckAdminLogin(dtoCheckAdminLogin dtoParamsAdminLogin);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsClientSession/CheckAdminLogin", ReplyAction="*")]
        System.Threading.Tasks.Task<int> CheckAdminLoginAsync(dtoCheckAdminLogin dtoParamsAdminLogin);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsClientSession/ChangePassword", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        dtoUserPassChangeResponse ChangePassword(dtoUserPassChangeRequest a_dtoUserPassChangeRequest);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsClientSession/ChangePassword", ReplyAction="*")]
        System.Threading.Tasks.Task<dtoUserPassChangeResponse> ChangePasswordAsync(dtoUserPassChangeRequest a_dtoUserPassChangeRequest);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsClientSession/ReportCrash", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        ReportCrashResponse ReportCrash(ReportCrashRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.imaging-vendor.example/wsClientSession/ReportCrash", ReplyAction="*")]
        System.Threading.Tasks.Task<ReportCrashResponse> ReportCrashAsync(ReportCrashRequest request);
    }
}
