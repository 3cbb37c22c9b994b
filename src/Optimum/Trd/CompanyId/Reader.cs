/*
 * Company id field on IdReader, typed to Companies.Detail, forwarding only its label.
 */
using Optimum.Library;

namespace Optimum.Trd.CompanyId
{
	internal class Reader : IdReader<Companies.Detail>
	{
		public Reader(string label) : base(label)
		{
		}
	}
}
