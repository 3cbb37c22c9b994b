namespace Optimum.Wrk.Tasks.CollectArticles;

[System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
internal class R {
    
    private static global::System.Resources.ResourceManager resourceMan;
    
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
            if ((resourceMan == null)) {
                global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Optimum.Wrk.Tasks.CollectArticles.R", typeof(R).Assembly);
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
    
    internal static string assignBarCode {
        get {
            return ResourceManager.GetString("assignBarCode", resourceCulture);
        }
    }
    
    internal static string barCode {
        get {
            return ResourceManager.GetString("barCode", resourceCulture);
        }
    }
    
    internal static string changeScanningSign {
        get {
            return ResourceManager.GetString("changeScanningSign", resourceCulture);
        }
    }
    
    internal static string collect {
        get {
            return ResourceManager.GetString("collect", resourceCulture);
        }
    }
    
    internal static string collectedAndNotCollectedArticles {
        get {
            return ResourceManager.GetString("collectedAndNotCollectedArticles", resourceCulture);
        }
    }
    
    internal static string collectedQuantity {
        get {
            return ResourceManager.GetString("collectedQuantity", resourceCulture);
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
    
    internal static string mAre_you_sure_you_want_to_cancel {
        get {
            return ResourceManager.GetString("mAre_you_sure_you_want_to_cancel", resourceCulture);
        }
    }
    
    internal static string mArticle_does_not_exist {
        get {
            return ResourceManager.GetString("mArticle_does_not_exist", resourceCulture);
        }
    }
    
    internal static string mOnly_last_scanned_article_quantity_could_be_changed {
        get {
            return ResourceManager.GetString("mOnly_last_scanned_article_quantity_could_be_changed", resourceCulture);
        }
    }
    
    internal static string notCollectedArticles {
        get {
            return ResourceManager.GetString("notCollectedArticles", resourceCulture);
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
    
    internal static string unknownArticles {
        get {
            return ResourceManager.GetString("unknownArticles", resourceCulture);
        }
    }
    
    internal static string xArticle_0_1_collected_quantity_is_larger_than_specified_in_collection_list {
        get {
            return ResourceManager.GetString("xArticle_0_1_collected_quantity_is_larger_than_specified_in_collection_list", resourceCulture);
        }
    }
    
    internal static string xArticle_0_1_collected_quantity_is_less_than_specified_in_collection_list {
        get {
            return ResourceManager.GetString("xArticle_0_1_collected_quantity_is_less_than_specified_in_collection_list", resourceCulture);
        }
    }
    
    internal static string xArticle_0_1_is_not_specified_in_collection_list {
        get {
            return ResourceManager.GetString("xArticle_0_1_is_not_specified_in_collection_list", resourceCulture);
        }
    }
    
    internal static string xArticle_bar_code_0_does_not_exist {
        get {
            return ResourceManager.GetString("xArticle_bar_code_0_does_not_exist", resourceCulture);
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
