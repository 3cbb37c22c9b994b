namespace zentevan.Trd.Actions.CollectDocumentArticles {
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
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Optimum.Custom.zentevan.Trd.Actions.CollectDocumentArticles.R", typeof(R).Assembly);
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
        
        internal static string _Attachments {
            get {
                return ResourceManager.GetString("_Attachments", resourceCulture);
            }
        }
        
        internal static string _DocumentsList {
            get {
                return ResourceManager.GetString("_DocumentsList", resourceCulture);
            }
        }
        
        internal static string _Execute {
            get {
                return ResourceManager.GetString("_Execute", resourceCulture);
            }
        }
        
        internal static string _Parameters {
            get {
                return ResourceManager.GetString("_Parameters", resourceCulture);
            }
        }
        
        internal static string kb {
            get {
                return ResourceManager.GetString("kb", resourceCulture);
            }
        }
        
        internal static string mDocument_is_marked_as_collected {
            get {
                return ResourceManager.GetString("mDocument_is_marked_as_collected", resourceCulture);
            }
        }
        
        internal static string saveAttachment {
            get {
                return ResourceManager.GetString("saveAttachment", resourceCulture);
            }
        }
        
        internal static string xCollected_articles_or_quantity_do_not_match_document {
            get {
                return ResourceManager.GetString("xCollected_articles_or_quantity_do_not_match_document", resourceCulture);
            }
        }
        
        internal static string xFile_could_not_be_found {
            get {
                return ResourceManager.GetString("xFile_could_not_be_found", resourceCulture);
            }
        }
        
        internal static string xMarked_more_than_one_document {
            get {
                return ResourceManager.GetString("xMarked_more_than_one_document", resourceCulture);
            }
        }
        
        internal static string xName_is_not_specified {
            get {
                return ResourceManager.GetString("xName_is_not_specified", resourceCulture);
            }
        }
        
        internal static string xScanned_document_is_collected {
            get {
                return ResourceManager.GetString("xScanned_document_is_collected", resourceCulture);
            }
        }
        
        internal static string xScanned_invoice_is_collected {
            get {
                return ResourceManager.GetString("xScanned_invoice_is_collected", resourceCulture);
            }
        }
        
        internal static string xScanned_invoice_no_does_not_exist {
            get {
                return ResourceManager.GetString("xScanned_invoice_no_does_not_exist", resourceCulture);
            }
        }
        
        internal static string xScanned_stock_receipt_voucher_is_collected {
            get {
                return ResourceManager.GetString("xScanned_stock_receipt_voucher_is_collected", resourceCulture);
            }
        }
        
        internal static string xScanned_stock_receipt_voucher_no_does_not_exist {
            get {
                return ResourceManager.GetString("xScanned_stock_receipt_voucher_no_does_not_exist", resourceCulture);
            }
        }
        
        internal static string xSelected_document_is_collected {
            get {
                return ResourceManager.GetString("xSelected_document_is_collected", resourceCulture);
            }
        }
        
        internal static string xSelected_document_is_not_invoice_and_not_stock_receipt_voucher {
            get {
                return ResourceManager.GetString("xSelected_document_is_not_invoice_and_not_stock_receipt_voucher", resourceCulture);
            }
        }
    }
}
