/*
 * Option reader offering the three shared option strings, in that order.
 */
using Optimum.Library;

namespace Optimum.Scr.ActLogAction
{
	class Reader: OptionReader
	{
		public Reader(string label)
			: base(label, Options)
		{
		}

        public static string[] Options = new string[] { R.option0, R.option1, R.option2 };
	}
}
