/*
 * Option editor over six fixed labels; each option's value is its position in the array.
 */
using Optimum.Library;

namespace zentevan.Trd.SldDlvMethod
{
	class Editor : OptionEditor
	{
		public static string[] Options = new string[] { "Atsiėmimas", "Venipak", "Zentevan", "Autobusas", "Raben", "Kita" };

		public Editor(string label, bool readOnly) : base(label, readOnly, Options) { }
	}
}
