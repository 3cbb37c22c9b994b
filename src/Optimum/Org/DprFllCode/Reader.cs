/*
 * Labelled read-only DbTextBox that passes dtDprFllCode to its base constructor.
 */
using Optimum.Library;

namespace Optimum.Org.DprFllCode
{
	internal class Reader : DbTextBox
	{
		public Reader(string label) : base(label, "dtDprFllCode", readOnly: true) { }
	}
}
