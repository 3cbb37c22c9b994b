/*
 * Read-only DbTextBox for a project name, key "dtPrjName".
 */
using Optimum.Library;

namespace Optimum.Org.PrjName
{
	class Reader : DbTextBox
	{
		public Reader(string label) : base(label, "dtPrjName", true) { }
	}
}
