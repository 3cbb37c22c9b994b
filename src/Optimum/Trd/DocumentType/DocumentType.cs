/*
 * Offers the nine localized document-type names as the choices of an option editor, with a
 * read-only variant. The names come from R. R creates its ResourceManager on first use and looks
 * up each string by key in the culture held in Culture.
 */
using System.CodeDom.Compiler;

namespace Optimum.Trd.DocumentType;

/// <summary>
/// Every instance, editable or read-only, gets the same static Options array as its choices.
/// </summary>
class Editor : Library.OptionEditor {
	public Editor(string label, bool readOnly) : base(label, readOnly, Options) {
	}

	/// <summary>
	/// Filled once, when the class is first used, so the names are those of the culture in effect
	/// then; later changes to R.Culture do not update this array.
	/// </summary>
	public static string[] Options = [
		R.order,
		R.invoice,
		R.returning,
		R.purchaseOrder,
		R.purchaseInvoice,
		R.purchaseReturning,
		R.stockReceiptVoucher,
		R.stockExpenditureVoucher,
		R.stockTransferVoucher
	];
}

/// <summary>
/// Typed access to the strings stored under Optimum.Trd.DocumentType.R in this assembly.
/// </summary>
[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
class R {
	/// <summary>
	/// Built on first access by ResourceManager and reused for every lookup after that.
	/// </summary>
	private static global::System.Resources.ResourceManager resourceMan;
	/// <summary>
	/// Stays null unless Culture is set; a null culture makes GetString use the current UI culture.
	/// </summary>
	private static global::System.Globalization.CultureInfo resourceCulture;
	internal R() {
	}

	[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
	internal static global::System.Resources.ResourceManager ResourceManager {
		get {
			// Only the first access creates the manager; later calls return the same instance.
			if (object.ReferenceEquals(resourceMan, null)) {
				global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Optimum.Trd.DocumentType.R", typeof(R).Assembly);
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

	internal static string invoice {
		get {
			// Each property does a fresh lookup on every read, so it follows the current Culture;
			// a missing key yields null.
			return ResourceManager.GetString("invoice", resourceCulture);
		}
	}

	internal static string order {
		get {
			return ResourceManager.GetString("order", resourceCulture);
		}
	}

	internal static string purchaseInvoice {
		get {
			return ResourceManager.GetString("purchaseInvoice", resourceCulture);
		}
	}

	internal static string purchaseOrder {
		get {
			return ResourceManager.GetString("purchaseOrder", resourceCulture);
		}
	}

	internal static string purchaseReturning {
		get {
			return ResourceManager.GetString("purchaseReturning", resourceCulture);
		}
	}

	internal static string returning {
		get {
			return ResourceManager.GetString("returning", resourceCulture);
		}
	}

	internal static string stockExpenditureVoucher {
		get {
			return ResourceManager.GetString("stockExpenditureVoucher", resourceCulture);
		}
	}

	internal static string stockReceiptVoucher {
		get {
			return ResourceManager.GetString("stockReceiptVoucher", resourceCulture);
		}
	}

	internal static string stockTransferVoucher {
		get {
			return ResourceManager.GetString("stockTransferVoucher", resourceCulture);
		}
	}

}

/// <summary>
/// Same choices as Editor, always built read-only.
/// </summary>
class Reader(string label) : Editor(label, true) {
}
