/*
 * Read-only and editable numeric boxes for dtAmount that give positive and negative values
 * different text markers.
 */
using Optimum.Library;


namespace Optimum.Ldg.AmountDC
{

	class Editor : DbNumericBox
	{
		public Editor(string label) : base(label, "dtAmount", false)
		{
			DisplayFormat = GetDisplayFormat(FractionDigits);
		}

		public static string GetDisplayFormat(int fractionDigits)
		{
			// Three sections for positive, negative and zero values. Positives get R.d in
			// parentheses and negatives get R.c, with the parentheses escaped as literals.
			return @"\(\{1}\) {0};\(\{2}\) {0};{0}".Args(
				DbNumericBox.GetDisplayFormat(fractionDigits), R.d, R.c);
		}
	}

	class Reader : DbNumericBox
	{
		public Reader(string label) : base(label, "dtAmount", true)
		{
			DisplayFormat = GetDisplayFormat(FractionDigits);
		}

		public static string GetDisplayFormat(int fractionDigits)
		{
			return @"\(\{1}\) {0};\(\{2}\) {0};{0}".Args(
				DbNumericBox.GetDisplayFormat(fractionDigits), R.d, R.c);
		}
	}

}
