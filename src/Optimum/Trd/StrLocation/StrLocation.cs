/*
 * Text boxes for dtStrLocation; Editor passes false as the flag and Reader passes true.
 */
using Optimum.Library;

namespace Optimum.Trd.StrLocation
{
	class Editor : DbTextBox
	{
		public Editor(string label)
			: base(label, "dtStrLocation", false)
		{
		}
	}

	class Reader : DbTextBox
	{
		public Reader(string label)
			: base(label, "dtStrLocation", true)
		{
		}
	}
}
