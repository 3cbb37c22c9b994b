/*
 * Labelled read-only DbTextBox that passes dtCmpName to its base constructor.
 */
using Optimum.Library;

namespace Optimum.Org.CmpName
{
	internal class Reader : DbTextBox
	{
		public Reader(string label) : base(label, "dtCmpName", readOnly: true) { }
	}
}
