namespace Optimum.Wrk.Processes {
    /// <summary>
    ///   Μια κλάση ισχυρού τύπου ενοποίησης για αναζήτηση συμβολοσειρών
    ///   που έχουν ενοποιηθεί, κ.λπ.
    /// </summary>
    // Αυτή η κλάση δημιουργήθηκε αυτόματα από την κλάση StronglyTypedResourceBuilder
    // μέσω ενός εργαλείου όπως το ResGen ή το Visual Studio.
    // Για να προσθέσετε ή να αφαιρέσετε ένα μέλος, επεξεργαστείτε το αρχείο .ResX και, στη συνέχεια, εκτελέστε ξανά το ResGen
    // με την επιλογή /str ή ξαναδημιουργήστε το έργο του VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class R {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal R() {
        }
        
        /// <summary>
        ///   Επιστρέφει την προσωρινή μνήμη ResourceManager που χρησιμοποιείται από αυτήν την κλάση.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Optimum.Wrk.Processes.R", typeof(R).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Αντικαθιστά την ιδιότητα CurrentUICulture του τρέχοντος νήματος για όλες τις
        ///   αναζητήσεις πόρων χρησιμοποιώντας αυτήν την κλάση ισχυρού τύπου.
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
        
        /// <summary>
        ///   Αναζητά μια ισχυρή ακολουθία τύπου που είναι εντοπισμένη.
        /// </summary>
        internal static string _Detail {
            get {
                return ResourceManager.GetString("_Detail", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια ισχυρή ακολουθία τύπου που είναι εντοπισμένη.
        /// </summary>
        internal static string departmentId {
            get {
                return ResourceManager.GetString("departmentId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια ισχυρή ακολουθία τύπου που είναι εντοπισμένη.
        /// </summary>
        internal static string dlnDtTime {
            get {
                return ResourceManager.GetString("dlnDtTime", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια ισχυρή ακολουθία τύπου που είναι εντοπισμένη.
        /// </summary>
        internal static string employeeId {
            get {
                return ResourceManager.GetString("employeeId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια ισχυρή ακολουθία τύπου που είναι εντοπισμένη.
        /// </summary>
        internal static string noRecords {
            get {
                return ResourceManager.GetString("noRecords", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια ισχυρή ακολουθία τύπου που είναι εντοπισμένη.
        /// </summary>
        internal static string page_Attachments {
            get {
                return ResourceManager.GetString("page_Attachments", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια ισχυρή ακολουθία τύπου που είναι εντοπισμένη.
        /// </summary>
        internal static string priority {
            get {
                return ResourceManager.GetString("priority", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια ισχυρή ακολουθία τύπου που είναι εντοπισμένη.
        /// </summary>
        internal static string procedureId {
            get {
                return ResourceManager.GetString("procedureId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια ισχυρή ακολουθία τύπου που είναι εντοπισμένη.
        /// </summary>
        internal static string projectId {
            get {
                return ResourceManager.GetString("projectId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια ισχυρή ακολουθία τύπου που είναι εντοπισμένη.
        /// </summary>
        internal static string showAllAttachments0 {
            get {
                return ResourceManager.GetString("showAllAttachments0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια ισχυρή ακολουθία τύπου που είναι εντοπισμένη.
        /// </summary>
        internal static string showAllAttachments1 {
            get {
                return ResourceManager.GetString("showAllAttachments1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια ισχυρή ακολουθία τύπου που είναι εντοπισμένη.
        /// </summary>
        internal static string showAllProcesses0 {
            get {
                return ResourceManager.GetString("showAllProcesses0", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια ισχυρή ακολουθία τύπου που είναι εντοπισμένη.
        /// </summary>
        internal static string showAllProcesses1 {
            get {
                return ResourceManager.GetString("showAllProcesses1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια ισχυρή ακολουθία τύπου που είναι εντοπισμένη.
        /// </summary>
        internal static string sourceId {
            get {
                return ResourceManager.GetString("sourceId", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Αναζητά μια ισχυρή ακολουθία τύπου που είναι εντοπισμένη.
        /// </summary>
        internal static string status {
            get {
                return ResourceManager.GetString("status", resourceCulture);
            }
        }
    }
}
