/*
 * Gives typed access to localized strings: each static property reads the key spelled like its
 * name from one shared ResourceManager, using the Culture stored here. The manager is created on
 * first use and then reused. The culture is shared by every property, and while it is null
 * ResourceManager falls back to the thread's current UI culture. No string is cached, so every
 * property read is a fresh lookup.
 */
using System.Text;
using System.Resources;
using System.Globalization;

namespace zentevan.Trd.Actions.FullInventory
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	internal class R {
		
		/// <summary>
		/// Holds the ResourceManager built on first access. Nothing in this class resets it.
		/// </summary>
		private static global::System.Resources.ResourceManager resourceMan;
		
		/// <summary>
		/// Stays null until Culture is set, and is passed to every GetString call below.
		/// </summary>
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal R() {
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					// The base name begins with Optimum.Custom rather than this class's namespace,
					// so lookups depend on that embedded resource name and not on where R lives.
					// If no resources match it, GetString throws MissingManifestResourceException.
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Optimum.Custom.zentevan.Trd.Actions.FullInventory.R", typeof(R).Assembly);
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
				// When the key is absent, GetString returns null rather than throwing, so callers
				// receive null for a missing entry.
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
		
		/// <summary>
		/// This key is separate from xArticle_does_not_exist, so the two entries can hold different
		/// text.
		/// </summary>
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
		
		internal static string mFact_articles_list_saved_successfully {
			get {
				return ResourceManager.GetString("mFact_articles_list_saved_successfully", resourceCulture);
			}
		}
		
		internal static string mScanned_contact_person_0 {
			get {
				return ResourceManager.GetString("mScanned_contact_person_0", resourceCulture);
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
		
		internal static string stcRcpTypeId {
			get {
				return ResourceManager.GetString("stcRcpTypeId", resourceCulture);
			}
		}
		
		internal static string store {
			get {
				return ResourceManager.GetString("store", resourceCulture);
			}
		}
		
		internal static string unknownArticles {
			get {
				return ResourceManager.GetString("unknownArticles", resourceCulture);
			}
		}
		
		/// <summary>
		/// The key is a string literal. Renaming this property leaves the lookup unchanged, but
		/// renaming the resource entry means editing the literal too.
		/// </summary>
		internal static string xArticle_bar_code_does_not_exist_0 {
			get {
				return ResourceManager.GetString("xArticle_bar_code_does_not_exist_0", resourceCulture);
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
		
		internal static string xArticle_with_bar_code_0_collected_quantity_is_negative {
			get {
				return ResourceManager.GetString("xArticle_with_bar_code_0_collected_quantity_is_negative", resourceCulture);
			}
		}
		
		internal static string xNo_articles {
			get {
				return ResourceManager.GetString("xNo_articles", resourceCulture);
			}
		}
		
		internal static string xOnly_last_scanned_article_quantity_could_be_changed {
			get {
				return ResourceManager.GetString("xOnly_last_scanned_article_quantity_could_be_changed", resourceCulture);
			}
		}
		
		internal static string xScanned_contact_person_does_not_exists {
			get {
				return ResourceManager.GetString("xScanned_contact_person_does_not_exists", resourceCulture);
			}
		}
		
		/// <summary>
		/// Like the others, this property reads through ResourceManager with resourceCulture on
		/// each call.
		/// </summary>
		internal static string xUnscanned_contact_person {
			get {
				return ResourceManager.GetString("xUnscanned_contact_person", resourceCulture);
			}
		}
	}
}
