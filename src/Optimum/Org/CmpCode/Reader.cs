/*
 * Labelled read-only DbTextBox that passes dtCmpCode to its base constructor.
 */
using Optimum.Library;

namespace Optimum.Org.CmpCode
{
	internal class Reader : DbTextBox
	{
		public Reader(string label) : base(label, "dtCmpCode", readOnly: true) { }
	}
}
