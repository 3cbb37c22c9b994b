namespace DbaService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.vendor.example/", ConfigurationName="DbaService.DbaServiceSoap")]
    public interface DbaServiceSoap {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/GetApkVersion", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetApkVersionResponse GetApkVersion(GetApkVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/GetApkVersion", ReplyAction="*")]
        System.Threading.Tasks.Task<GetApkVersionResponse> GetApkVersionAsync(GetApkVersionRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/GetLicenceInfo", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetLicenceInfoResponse GetLicenceInfo(GetLicenceInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/GetLicenceInfo", ReplyAction="*")]
        System.Threading.Tasks.Task<GetLicenceInfoResponse> GetLicenceInfoAsync(GetLicenceInfoRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/GetHolidays", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetHolidaysResponse GetHolidays(GetHolidaysRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/GetHolidays", ReplyAction="*")]
        System.Threading.Tasks.Task<GetHolidaysResponse> GetHolidaysAsync(GetHolidaysRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/GetLtCompany", ReplyAction="*")]
        [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
        GetLtCompanyResponse GetLtCompany(GetLtCompanyRequest request);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.vendor.example/GetLtCompany", ReplyAction="*")]
        System.Threading.Tasks.Task<GetLtCompanyResponse> GetLtCompanyAsync(GetLtCompanyRequest request);
    }
}
