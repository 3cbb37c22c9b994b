/*
 * Option reader offering the two shared option strings, in order.
 */
using Optimum.Library;

namespace Optimum.Org.Sex
{
	class Reader: OptionReader
	{
		public Reader(string label)
			: base(label, Options)
		{
		}

		public static string[] Options = new string[] { R.option0, R.option1 };
	}
}
