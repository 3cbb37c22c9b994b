/*
 * Editable and read-only numeric boxes for dtMargin values. The editor accepts only 0 to 1, and
 * both show two fewer fraction digits plus a percent sign.
 */
namespace Optimum.Trd.Margin;

class Editor : Library.DbNumericBox {
	public Editor(string label) : base(label, "dtMargin", false) {
		ValidMinValue = 0;
		ValidMaxValue = 1;
		DisplayFormat = GetDisplayFormat(Settings.DbTypes["dtMargin"].FractionDigits - 2) + "%";
	}
}

class Reader : Library.DbNumericBox {
	public Reader(string label) : base(label, "dtMargin", true) {
		DisplayFormat = GetDisplayFormat(Settings.DbTypes["dtMargin"].FractionDigits - 2) + "%";
	}
}
