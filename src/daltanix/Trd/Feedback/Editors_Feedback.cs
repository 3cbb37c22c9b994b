/*
 * Defines a three-choice rating editor with fixed options, and a read-only variant of it for
 * display.
 */
using Optimum.Library;

namespace daltanix.Trd.Feedback
{
	class Editor : OptionEditor
	{
		public static string[] Options = { "Blogai", "Normaliai", "Gerai" };

		public Editor(string label, bool readOnly = false, bool optional = false)
			: base(label, readOnly, Options)
		{
			Optional = optional;
		}
	}


	class Reader : Editor
	{
		public Reader(string label)
			: base(label, true)
		{
		}
	}
}
