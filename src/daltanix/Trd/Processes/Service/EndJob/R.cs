/*
 * Generated resource accessor for the end-job screen and its article edit activity.
 * ResourceManager is created on first use from the embedded resource named in its constructor.
 * Each string property looks up its key through that manager, using the culture held in Culture.
 */
namespace daltanix.Trd.Processes.Service.EndJob {
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class R {
        
        /// <summary>
        /// Null until ResourceManager is first read; after that it holds the cached manager.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null by default, in which case ResourceManager.GetString uses the current thread's UI
        /// culture.
        /// </summary>
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal R() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                // The manager is built only on first access and reused afterwards.
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Optimum.Custom.daltanix.Trd.Processes.Service.EndJob.R", typeof(R).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string _Execute {
            get {
                // Returns the string stored under the key _Execute, or null if the resource has no
                // such key.
                return ResourceManager.GetString("_Execute", resourceCulture);
            }
        }
        
        internal static string _Execute_ArticlesEdit {
            get {
                // Returns the string stored under the key _Execute_ArticlesEdit, or null if the
                // resource has no such key.
                return ResourceManager.GetString("_Execute_ArticlesEdit", resourceCulture);
            }
        }
    }
}
