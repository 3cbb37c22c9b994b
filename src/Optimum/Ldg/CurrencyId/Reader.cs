/*
 * Read-only text box bound to the dtCurrencyId type.
 */
using Optimum.Library;

namespace Optimum.Ldg.CurrencyId
{

	class Reader : DbTextBox
	{
		public Reader(string label) : base(label, "dtCurrencyId", true) {}
	}

}
