/*
 * Offers three localized priority options; Reader is the same editor fixed to read-only.
 */
namespace Optimum.Wrk.Priority
{
	class Editor : Library.OptionEditor
	{
		public Editor(string label, bool readOnly)
			: base(label, readOnly, Options)
		{
		}

		public static string[] Options = new string[] { R.option0, R.option1, R.option2 };
	}

	class Reader : Editor
	{
		public Reader(string label)
			: base(label, true)
		{
		}
	}
}
