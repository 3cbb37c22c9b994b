/*
 * Read-only choice among four status texts from R, shared by every Reader through the static
 * Options array.
 */
namespace Optimum.Wrk.PrcStatus
{
	class Reader : Library.OptionReader
	{
		public Reader(string label)
			: base(label, Options)
		{
		}

		public static string[] Options = new string[] { R.option0, R.option1, R.option2, R.option3 };
	}
}
