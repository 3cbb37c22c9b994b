/*
 * Option editor over three resource labels; CallCustomer indexes its static array by stored value.
 */
using Optimum.Library;
using Resx._eshop.Trd.PmnMethod;

namespace _eshop.Trd.PmnMethod
{
	class Editor : OptionEditor
	{
		public static string[] Options = new string[] { R.option0, R.option1, R.option2 };

		public Editor(string label, bool readOnly) : base(label, readOnly, Options) { }
	}
}
