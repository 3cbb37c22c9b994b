/*
 * Labelled read-only DbTextBox that passes dtDprName to its base constructor.
 */
using Optimum.Library;

namespace Optimum.Org.DprName
{
	internal class Reader : DbTextBox
	{
		public Reader(string label) : base(label, "dtDprName", readOnly: true) { }
	}
}
