/*
 * Strongly typed accessor for the "Optimum.Trd.Companies.R" resource set. Each static string
 * property reads its own key through one lazily created ResourceManager, passing the optional
 * Culture override. Keys with a leading underscore and plain keys are looked up the same way,
 * because the underscore is simply part of the key text.
 */
namespace Optimum.Trd.Companies {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class R {
        
        /// <summary>
        /// Null until ResourceManager is first read, then shared by every property of this class.
        /// </summary>
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        /// Null unless Culture is set, in which case GetString uses the current thread's UI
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
                if (object.ReferenceEquals(resourceMan, null)) {
                    // The base name must match the embedded resource name in this assembly, or
                    // every lookup throws MissingManifestResourceException.
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Optimum.Trd.Companies.R", typeof(R).Assembly);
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
                // Changing this affects every later lookup through this class, not just one
                // property.
                resourceCulture = value;
            }
        }
        
        internal static string _Address {
            get {
                // GetString returns null when the key is missing, so callers may receive null
                // rather than an exception.
                return ResourceManager.GetString("_Address", resourceCulture);
            }
        }
        
        internal static string _Browse {
            get {
                // Looks up "_Browse" with the Culture override.
                return ResourceManager.GetString("_Browse", resourceCulture);
            }
        }
        
        internal static string _CntEmployees {
            get {
                // Looks up "_CntEmployees"; like every property here, it returns null when the key
                // is absent.
                return ResourceManager.GetString("_CntEmployees", resourceCulture);
            }
        }
        
        internal static string _CntPersons {
            get {
                // Looks up "_CntPersons" with the Culture override.
                return ResourceManager.GetString("_CntPersons", resourceCulture);
            }
        }
        
        internal static string _Debt {
            get {
                // Looks up "_Debt"; the underscore is part of the key, so this key is separate
                // from "debt" below.
                return ResourceManager.GetString("_Debt", resourceCulture);
            }
        }
        
        internal static string _Detail {
            get {
                // Looks up "_Detail" with the Culture override.
                return ResourceManager.GetString("_Detail", resourceCulture);
            }
        }
        
        internal static string _SlsArtGroups {
            get {
                // Looks up "_SlsArtGroups" with the Culture override.
                return ResourceManager.GetString("_SlsArtGroups", resourceCulture);
            }
        }
        
        internal static string _SlsArticles {
            get {
                // Looks up "_SlsArticles" with the Culture override.
                return ResourceManager.GetString("_SlsArticles", resourceCulture);
            }
        }
        
        internal static string _SqliteBrowse {
            get {
                // Looks up "_SqliteBrowse" with the Culture override.
                return ResourceManager.GetString("_SqliteBrowse", resourceCulture);
            }
        }
        
        internal static string address {
            get {
                // Looks up the plain key "address", which is separate from "_Address" above.
                return ResourceManager.GetString("address", resourceCulture);
            }
        }
        
        internal static string artCode {
            get {
                // Looks up "artCode"; it returns null when the key is absent.
                return ResourceManager.GetString("artCode", resourceCulture);
            }
        }
        
        internal static string bankId {
            get {
                // Looks up "bankId" with the Culture override.
                return ResourceManager.GetString("bankId", resourceCulture);
            }
        }
        
        internal static string bnkAccountNo {
            get {
                // Looks up "bnkAccountNo" with the Culture override.
                return ResourceManager.GetString("bnkAccountNo", resourceCulture);
            }
        }
        
        internal static string bnkCorrespondentId {
            get {
                // Looks up "bnkCorrespondentId" with the Culture override.
                return ResourceManager.GetString("bnkCorrespondentId", resourceCulture);
            }
        }
        
        internal static string bnkCrsAccountNo {
            get {
                // Looks up "bnkCrsAccountNo" with the Culture override.
                return ResourceManager.GetString("bnkCrsAccountNo", resourceCulture);
            }
        }
        
        internal static string cityId {
            get {
                // Looks up "cityId" with the Culture override.
                return ResourceManager.GetString("cityId", resourceCulture);
            }
        }
        
        internal static string crdLimit {
            get {
                // Looks up "crdLimit" with the Culture override.
                return ResourceManager.GetString("crdLimit", resourceCulture);
            }
        }
        
        internal static string cstDebt {
            get {
                // Looks up "cstDebt" with the Culture override.
                return ResourceManager.GetString("cstDebt", resourceCulture);
            }
        }
        
        internal static string cstGroupId {
            get {
                // Looks up "cstGroupId" with the Culture override.
                return ResourceManager.GetString("cstGroupId", resourceCulture);
            }
        }
        
        internal static string cstOverdue {
            get {
                // Looks up "cstOverdue" with the Culture override.
                return ResourceManager.GetString("cstOverdue", resourceCulture);
            }
        }
        
        internal static string cstPrepayment {
            get {
                // Looks up "cstPrepayment" with the Culture override.
                return ResourceManager.GetString("cstPrepayment", resourceCulture);
            }
        }
        
        internal static string currencyId {
            get {
                // Looks up "currencyId" with the Culture override.
                return ResourceManager.GetString("currencyId", resourceCulture);
            }
        }
        
        internal static string dbtLimit {
            get {
                // Looks up "dbtLimit" with the Culture override.
                return ResourceManager.GetString("dbtLimit", resourceCulture);
            }
        }
        
        internal static string debt {
            get {
                // Looks up the plain key "debt", which is separate from "_Debt".
                return ResourceManager.GetString("debt", resourceCulture);
            }
        }
        
        internal static string discount {
            get {
                // Looks up "discount" with the Culture override.
                return ResourceManager.GetString("discount", resourceCulture);
            }
        }
        
        internal static string eMail {
            get {
                // Looks up "eMail"; key matching is by exact text, so the casing shown here is
                // what must exist in the resources.
                return ResourceManager.GetString("eMail", resourceCulture);
            }
        }
        
        internal static string fax {
            get {
                // Looks up "fax" with the Culture override.
                return ResourceManager.GetString("fax", resourceCulture);
            }
        }
        
        internal static string indBranchId {
            get {
                // Looks up "indBranchId" with the Culture override.
                return ResourceManager.GetString("indBranchId", resourceCulture);
            }
        }
        
        internal static string margin {
            get {
                // Looks up "margin" with the Culture override.
                return ResourceManager.GetString("margin", resourceCulture);
            }
        }
        
        internal static string mobile {
            get {
                // Looks up "mobile" with the Culture override.
                return ResourceManager.GetString("mobile", resourceCulture);
            }
        }
        
        internal static string name {
            get {
                // Looks up "name" with the Culture override.
                return ResourceManager.GetString("name", resourceCulture);
            }
        }
        
        internal static string phone {
            get {
                // Looks up "phone" with the Culture override.
                return ResourceManager.GetString("phone", resourceCulture);
            }
        }
        
        internal static string pstCode {
            get {
                // Looks up "pstCode" with the Culture override.
                return ResourceManager.GetString("pstCode", resourceCulture);
            }
        }
        
        internal static string slsUntPrice {
            get {
                // Looks up "slsUntPrice" with the Culture override.
                return ResourceManager.GetString("slsUntPrice", resourceCulture);
            }
        }
        
        internal static string splDebt {
            get {
                // Looks up "splDebt" with the Culture override.
                return ResourceManager.GetString("splDebt", resourceCulture);
            }
        }
        
        internal static string splGroupId {
            get {
                // Looks up "splGroupId" with the Culture override.
                return ResourceManager.GetString("splGroupId", resourceCulture);
            }
        }
        
        internal static string splOverdue {
            get {
                // Looks up "splOverdue" with the Culture override.
                return ResourceManager.GetString("splOverdue", resourceCulture);
            }
        }
        
        internal static string splPrepayment {
            get {
                // Looks up "splPrepayment" with the Culture override.
                return ResourceManager.GetString("splPrepayment", resourceCulture);
            }
        }
        
        internal static string telephony {
            get {
                // Looks up "telephony" with the Culture override.
                return ResourceManager.GetString("telephony", resourceCulture);
            }
        }
        
        internal static string vatCode {
            get {
                // Looks up "vatCode" with the Culture override.
                return ResourceManager.GetString("vatCode", resourceCulture);
            }
        }
        
        internal static string web {
            get {
                // Looks up "web" with the Culture override.
                return ResourceManager.GetString("web", resourceCulture);
            }
        }
        
        internal static string wwwAddress {
            get {
                // Looks up "wwwAddress"; as with every property here, the result is null when the
                // key is absent.
                return ResourceManager.GetString("wwwAddress", resourceCulture);
            }
        }
    }
}
