/*
 * CstGroupId field on IdReaderNoDetails; the constructor only forwards its label.
 */
using Optimum.Library;

namespace Optimum.Trd.CstGroupId
{
	internal class Reader : IdReaderNoDetails
	{
		public Reader(string label) : base(label)
		{
		}
	}
}
