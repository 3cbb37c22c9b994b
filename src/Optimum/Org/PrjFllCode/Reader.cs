/*
 * Read-only DbTextBox for a project's full code, key "dtPrjFllCode".
 */
using Optimum.Library;

namespace Optimum.Org.PrjFllCode
{
	class Reader : DbTextBox
	{
		public Reader(string label) : base(label, "dtPrjFllCode", true) { }
	}
}
