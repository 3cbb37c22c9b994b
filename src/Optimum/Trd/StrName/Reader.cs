/*
 * Reader text box bound to the database type dtStrName.
 */
using Optimum.Library;

namespace Optimum.Trd.StrName
{
	class Reader : DbTextBox
	{
		public Reader(string label)
			: base(label, "dtStrName", true)
		{
		}
	}
}
