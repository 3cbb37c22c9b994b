/*
 * Editable and read-only numeric boxes for dtDiscount values. The editor accepts only 0 to 1, and
 * both show two fewer fraction digits than the type, plus a percent sign.
 */
namespace Optimum.Trd.Discount;

class Editor : Library.DbNumericBox {
	public Editor(string label) : base(label, "dtDiscount", false) {
		ValidMinValue = 0;
		ValidMaxValue = 1;
		DisplayFormat = GetDisplayFormat(Settings.DbTypes["dtDiscount"].FractionDigits - 2) + "%";
	}
}

class Reader : Library.DbNumericBox {
	public Reader(string label) : base(label, "dtDiscount", true) {
		DisplayFormat = GetDisplayFormat(Settings.DbTypes["dtDiscount"].FractionDigits - 2) + "%";
	}
}
