/*
 * Reader text box bound to the database type dtStrFllCode.
 */
using Optimum.Library;

namespace Optimum.Trd.StrFllCode
{
	class Reader : DbTextBox
	{
		public Reader(string label)
			: base(label, "dtStrFllCode", true)
		{
		}
	}
}
