/*
 * Numeric Editor and Reader for dtVatTariff values, both displayed as percentages; only the Editor
 * limits the range.
 */
using Optimum.Library;

namespace Optimum.Trd.VatTariff
{
	class Editor : DbNumericBox
	{
		public Editor(string label)
			: base(label, "dtVatTariff", false)
		{
			// Tariffs are stored as fractions, so 0 to 1 covers 0% to 100%.
			ValidMinValue = 0;
			ValidMaxValue = 1;
			// The % suffix makes .NET formatting multiply by 100, which uses up two stored
			// fraction digits, so 0.24 shows as 24%.
			DisplayFormat = GetDisplayFormat(Settings.DbTypes["dtVatTariff"].FractionDigits - 2) + "%";
		}
	}

	class Reader : DbNumericBox
	{
		public Reader(string label)
			: base(label, "dtVatTariff", true)
		{
			DisplayFormat = GetDisplayFormat(Settings.DbTypes["dtVatTariff"].FractionDigits - 2) + "%";
		}
	}
}
