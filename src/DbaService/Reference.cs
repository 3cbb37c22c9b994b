namespace DbaService {
    using System;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.vendor.example/")]
    public partial class User {
        
        private string userNameField;
        
        private string passwordField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string UserName {
            get {
                return this.userNameField;
            }
            set {
                this.userNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string Password {
            get {
                return this.passwordField;
            }
            set {
                this.passwordField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetApkVersion", WrapperNamespace="http://www.vendor.example/", IsWrapped=true)]
    public partial class GetApkVersionRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.vendor.example/", Order=0)]
        public DbaService.User user;
        
        public GetApkVersionRequest() {
        }
        
        public GetApkVersionRequest(DbaService.User user) {
            this.user = user;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetApkVersionResponse", WrapperNamespace="http://www.vendor.example/", IsWrapped=true)]
    public partial class GetApkVersionResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="http://www.vendor.example/", Order=0)]
        public int GetApkVersionResult;
        
        public GetApkVersionResponse() {
        }
        
        public GetApkVersionResponse(int GetApkVersionResult) {
            this.GetApkVersionResult = GetApkVersionResult;
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLicenceInfo", WrapperNamespace="http://www.vendor.example/", IsWrapped=true)]
    public partial class GetLicenceInfoRequest {
        
        public GetLicenceInfoRequest() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLicenceInfoResponse", WrapperNamespace="http://www.vendor.example/", IsWrapped=true)]
    public partial class GetLicenceInfoResponse {
        
        public GetLicenceInfoResponse() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetHolidays", WrapperNamespace="http://www.vendor.example/", IsWrapped=true)]
    public partial class GetHolidaysRequest {
        
        public GetHolidaysRequest() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetHolidaysResponse", WrapperNamespace="http://www.vendor.example/", IsWrapped=true)]
    public partial class GetHolidaysResponse {
        
        public GetHolidaysResponse() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLtCompany", WrapperNamespace="http://www.vendor.example/", IsWrapped=true)]
    public partial class GetLtCompanyRequest {
        
        public GetLtCompanyRequest() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetLtCompanyResponse", WrapperNamespace="http://www.vendor.example/", IsWrapped=true)]
    public partial class GetLtCompanyResponse {
        
        public GetLtCompanyResponse() {
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.2.0-preview1.23462.5")]
    public partial class DbaServiceSoapClient : System.ServiceModel.ClientBase<DbaService.DbaServiceSoap>, DbaService.DbaServiceSoap {
        
        public DbaServiceSoapClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DbaService.GetApkVersionResponse DbaService.DbaServiceSoap.GetApkVersion(DbaService.GetApkVersionRequest request) {
            return base.Channel.GetApkVersion(request);
        }
        
        public int GetApkVersion(DbaService.User user) {
            DbaService.GetApkVersionRequest inValue = new DbaService.GetApkVersionRequest();
            inValue.user = user;
            DbaService.GetApkVersionResponse retVal = ((DbaService.DbaServiceSoap)(this)).GetApkVersion(inValue);
            return retVal.GetApkVersionResult;
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DbaService.GetApkVersionResponse> DbaService.DbaServiceSoap.GetApkVersionAsync(DbaService.GetApkVersionRequest request) {
            return base.Channel.GetApkVersionAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DbaService.GetLicenceInfoResponse DbaService.DbaServiceSoap.GetLicenceInfo(DbaService.GetLicenceInfoRequest request) {
            return base.Channel.GetLicenceInfo(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DbaService.GetLicenceInfoResponse> DbaService.DbaServiceSoap.GetLicenceInfoAsync(DbaService.GetLicenceInfoRequest request) {
            return base.Channel.GetLicenceInfoAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DbaService.GetHolidaysResponse DbaService.DbaServiceSoap.GetHolidays(DbaService.GetHolidaysRequest request) {
            return base.Channel.GetHolidays(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DbaService.GetHolidaysResponse> DbaService.DbaServiceSoap.GetHolidaysAsync(DbaService.GetHolidaysRequest request) {
            return base.Channel.GetHolidaysAsync(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        DbaService.GetLtCompanyResponse DbaService.DbaServiceSoap.GetLtCompany(DbaService.GetLtCompanyRequest request) {
            return base.Channel.GetLtCompany(request);
        }
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<DbaService.GetLtCompanyResponse> DbaService.DbaServiceSoap.GetLtCompanyAsync(DbaService.GetLtCompanyRequest request) {
            return base.Channel.GetLtCompanyAsync(request);
        }
    }
}
