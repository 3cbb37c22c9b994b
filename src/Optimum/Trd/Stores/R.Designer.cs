namespace Optimum.Trd.Stores {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class R {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal R() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Optimum.Trd.Stores.R", typeof(R).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string _Address {
            get {
                return ResourceManager.GetString("_Address", resourceCulture);
            }
        }
        
        internal static string _Browse {
            get {
                return ResourceManager.GetString("_Browse", resourceCulture);
            }
        }
        
        internal static string _Detail {
            get {
                return ResourceManager.GetString("_Detail", resourceCulture);
            }
        }
        
        internal static string _Interest {
            get {
                return ResourceManager.GetString("_Interest", resourceCulture);
            }
        }
        
        internal static string address {
            get {
                return ResourceManager.GetString("address", resourceCulture);
            }
        }
        
        internal static string cityId {
            get {
                return ResourceManager.GetString("cityId", resourceCulture);
            }
        }
        
        internal static string consignment {
            get {
                return ResourceManager.GetString("consignment", resourceCulture);
            }
        }
        
        internal static string departmentId {
            get {
                return ResourceManager.GetString("departmentId", resourceCulture);
            }
        }
        
        internal static string employeeId {
            get {
                return ResourceManager.GetString("employeeId", resourceCulture);
            }
        }
        
        internal static string projectId {
            get {
                return ResourceManager.GetString("projectId", resourceCulture);
            }
        }
        
        internal static string pstCode {
            get {
                return ResourceManager.GetString("pstCode", resourceCulture);
            }
        }
    }
}
