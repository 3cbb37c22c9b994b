#pragma warning disable 1591

namespace Optimum.Trd.Actions.CollectArticles {
    
    
    /// <summary>
    ///  String resources (read only).
    ///</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class R {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal R() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        ///</summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Optimum.Trd.Actions.CollectArticles.R", typeof(R).Assembly);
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
        
        internal static string _Execute {
            get {
                return ResourceManager.GetString("_Execute", resourceCulture);
            }
        }
        
        internal static string actions {
            get {
                return ResourceManager.GetString("actions", resourceCulture);
            }
        }
        
        internal static string addQuantity {
            get {
                return ResourceManager.GetString("addQuantity", resourceCulture);
            }
        }
        
        internal static string article {
            get {
                return ResourceManager.GetString("article", resourceCulture);
            }
        }
        
        internal static string articleDetails {
            get {
                return ResourceManager.GetString("articleDetails", resourceCulture);
            }
        }
        
        internal static string articles {
            get {
                return ResourceManager.GetString("articles", resourceCulture);
            }
        }
        
        internal static string assignBarCode {
            get {
                return ResourceManager.GetString("assignBarCode", resourceCulture);
            }
        }
        
        internal static string changeScanningSign {
            get {
                return ResourceManager.GetString("changeScanningSign", resourceCulture);
            }
        }
        
        internal static string editLastQuantity {
            get {
                return ResourceManager.GetString("editLastQuantity", resourceCulture);
            }
        }
        
        internal static string insertArticle {
            get {
                return ResourceManager.GetString("insertArticle", resourceCulture);
            }
        }
        
        internal static string knownAndUnknownArticles {
            get {
                return ResourceManager.GetString("knownAndUnknownArticles", resourceCulture);
            }
        }
        
        internal static string mAre_you_sure_you_want_to_cancel_collect_articles {
            get {
                return ResourceManager.GetString("mAre_you_sure_you_want_to_cancel_collect_articles", resourceCulture);
            }
        }
        
        internal static string mArticle_does_not_exist {
            get {
                return ResourceManager.GetString("mArticle_does_not_exist", resourceCulture);
            }
        }
        
        internal static string mBar_codes_were_saved_to_server_successfully {
            get {
                return ResourceManager.GetString("mBar_codes_were_saved_to_server_successfully", resourceCulture);
            }
        }
        
        internal static string quantity {
            get {
                return ResourceManager.GetString("quantity", resourceCulture);
            }
        }
        
        internal static string scanWithDeviceCamera {
            get {
                return ResourceManager.GetString("scanWithDeviceCamera", resourceCulture);
            }
        }
        
        internal static string showAllArticles {
            get {
                return ResourceManager.GetString("showAllArticles", resourceCulture);
            }
        }
        
        internal static string unknownArticles {
            get {
                return ResourceManager.GetString("unknownArticles", resourceCulture);
            }
        }
        
        internal static string xArticle_bar_code_is_not_specified {
            get {
                return ResourceManager.GetString("xArticle_bar_code_is_not_specified", resourceCulture);
            }
        }
        
        internal static string xArticle_does_not_exist {
            get {
                return ResourceManager.GetString("xArticle_does_not_exist", resourceCulture);
            }
        }
        
        internal static string xOnly_last_scanned_article_quantity_could_be_changed {
            get {
                return ResourceManager.GetString("xOnly_last_scanned_article_quantity_could_be_changed", resourceCulture);
            }
        }
    }
}
#pragma warning restore 1591
