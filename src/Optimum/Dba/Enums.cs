/*
 * Declares option lists for several modules, each in its own namespace, so most of them can share
 * the name Option. Members without explicit values take 0, 1, 2 and so on in the order they are
 * declared. Inserting or reordering members therefore changes the number of every later one.
 */
namespace Optimum.Dba
{
	public enum Pricing
	{
		Primary,
		Alternate,
	}
}

namespace Optimum.Grg.Payer
{
	public enum Option
	{
		Customer,
		Insurer,
		Garage
	}
}

namespace Optimum.Grg.PrtLocation
{
	/// <summary>
	/// Undefined is 0. The other eight positions go clockwise around the vehicle seen from above,
	/// from FrontLeft (1) to Left (8).
	/// </summary>
	public enum Option
	{
		Undefined,
		FrontLeft,
		Front,
		FrontRight,
		Right,
		RearRight,
		Rear,
		RearLeft,
		Left
	}
}

namespace Optimum.Grg.PrtStatus
{
	public enum Option
	{
		Repairable,
		Replaceable,
		DeliveredByClient
	}
}

namespace Optimum.Library
{
	public enum EditFormMode
	{
		/// <summary>
		/// Insert is an alias for InsertNew, so both are 0, and Edit is 2.
		/// </summary>
		InsertNew, InsertCopy, Edit, Insert = InsertNew
	}

	/// <summary>
	/// Values of the "EditMode" extra, which EditActivity reads back as EditFormMode.
	/// </summary>
	enum EditModes
	{
		/// <summary>
		/// The casts tie these values to EditFormMode: Insert is 0 and Update is 2, never 1. An
		/// EditModes value therefore converts directly to the matching EditFormMode.
		/// </summary>
		Insert = (int)EditFormMode.Insert, Update = (int)EditFormMode.Edit
	}

	public static class FileExtension
	{
		/// <summary>
		/// Each constant includes the leading dot, so it can be appended straight to a file name.
		/// </summary>
		public const string Tmp = ".tmp";
		public const string Txt = ".txt";
		public const string Csv = ".csv";
		public const string Xml = ".xml";
		public const string Xlsx = ".xlsx";
		public const string Docx = ".docx";
		public const string Pdf = ".pdf";
		public const string Bck = ".bck";
		public const string Msg = ".msg";
		public const string Zip = ".zip";
		public const string Acc = ".acc";
		public const string Pfx = ".pfx";
		public const string Bat = ".bat";
		public const string Msi = ".msi";
		public const string Json = ".json";
		public const string Eml = ".eml";
		public const string Jpg = ".jpg";
		public const string Png = ".png";
		public const string Bmp = ".bmp";
		public const string Gif = ".gif";
		public const string Jpeg = ".jpeg";
		public const string Tif = ".tif";
		public const string Tiff = ".tiff";
		public const string Webp = ".webp";
	}

	internal enum GroupSeparatorStyle
	{
		NoText, TextOnly, RadioButton, CheckBox, ColumnLabels
	}

	internal enum ImageEditorStyle
	{
		/// <summary>
		/// Image is an alias for Photo, so both are 0.
		/// </summary>
		Photo, Signature, Image = Photo
	}
}

namespace Optimum.Org.Sex
{
	public enum Option
	{
		Female,
		Male
	}
}

namespace Optimum.Scr.ActLogAction
{
	public enum Option
	{
		Insert,
		Update,
		Delete
	}
}

namespace Optimum.Trd.ClcStatus
{
	public enum Option
	{
		NoCollection, Collecting, Missed, Collected
	}
}

namespace Optimum.Trd.DocumentType
{
	public enum Option
	{
		Order, Invoice, Returning, PurchaseOrder, PurchaseInvoice, PurchaseReturning, StockReceiptVoucher, StockExpenditureVoucher, StockTransferVoucher
	}
}

namespace dorvenia.Trd.InpSource
{
	public enum Option
	{
		/// <summary>
		/// These are the same three members, in the same order, as zentevan.Trd.InpSource, so the
		/// values match: Scanner 0, Scales 1, Scales_Akzo 2.
		/// </summary>
		Scanner, Scales, Scales_Akzo
	}
}

namespace zentevan.Trd.InpSource
{
	public enum Option
	{
		Scanner, Scales, Scales_Akzo
	}
}

namespace Optimum.Wrk.EmpAsgMethod
{
	public enum Option
	{
		Auto, Manual, SelfAssignment
	}
}

namespace Optimum.Wrk.PrcStatus
{
	public enum Option
	{
		InProgress, Suspended, Cancelled, Finished
	}
}

namespace Optimum.Wrk.Priority
{
	public enum Option
	{
		Low, Normal, High
	}
}

namespace Optimum.Wrk.Routing
{
	public enum Option
	{
		OneTask, FewTasks, AllTasks
	}
}

namespace Optimum.Wrk.Tasks
{
	public enum Presence
	{
		Hidden, ReadOnly, Optional, Required
	}
}

namespace _eshop.Trd.DlvMethod
{
	public enum Option
	{
		PickUp,
		Delivery
	}
}

namespace _eshop.Trd.PmnMethod
{
	public enum Option
	{
		COD,
		BankLink,
		PaymentOrder
	}
}

namespace zentevan.Trd.SldDlvMethod
{
	public enum Option
	{
		PickUp,
		Venipak,
		Zentevan,
		Bus,
		Raben,
		Other
	}
}
