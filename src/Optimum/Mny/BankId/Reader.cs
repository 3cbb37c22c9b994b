/*
 * Labelled read-only DbTextBox that passes dtBankId to its base constructor.
 */
using Optimum.Library;

namespace Optimum.Mny.BankId
{
	internal class Reader : DbTextBox
	{
		public Reader(string label) : base(label, "dtBankId", readOnly: true) { }
	}
}
