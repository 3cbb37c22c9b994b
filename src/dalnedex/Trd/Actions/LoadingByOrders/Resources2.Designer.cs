#pragma warning disable 1591

namespace dalnedex.Trd.Actions.LoadingByOrders {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal partial class R {
        
        private static System.Resources.ResourceManager resourceMan;
        
        private static System.Globalization.CultureInfo resourceCulture;
        
        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal R() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("Optimum.Custom.dalnedex.Trd.Actions.LoadingByOrders.R", typeof(R).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Execute.
        /// </summary>
        internal static string _Execute {
            get {
                return ResourceManager.GetString("_Execute", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Execute_OrdArticles.
        /// </summary>
        internal static string _Execute_OrdArticles {
            get {
                return ResourceManager.GetString("_Execute_OrdArticles", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to _Parameters.
        /// </summary>
        internal static string _Parameters {
            get {
                return ResourceManager.GetString("_Parameters", resourceCulture);
            }
        }
    }
}

#pragma warning restore 1591
