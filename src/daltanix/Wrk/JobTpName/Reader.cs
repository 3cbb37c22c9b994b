/*
 * Database text box bound to dtJobTpName, always built with flag true.
 */
using Optimum.Library;

namespace daltanix.Wrk.JobTpName
{
	class Reader : DbTextBox
	{
		public Reader(string label) : base(label, "dtJobTpName", true) { }
	}
}
