/*
 * Numeric boxes for dtUntCost; Editor passes false as the flag and Reader passes true.
 */
using Optimum.Library;

namespace Optimum.Trd.UntCost
{
	class Editor : DbNumericBox
	{
		public Editor(string label)
			: base(label, "dtUntCost", false)
		{
		}
	}

	class Reader : DbNumericBox
	{
		public Reader(string label)
			: base(label, "dtUntCost", true)
		{
		}
	}
}
