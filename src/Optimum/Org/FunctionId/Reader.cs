/*
 * Function display built on IdReaderNoDetails; adds only a labelled constructor.
 */
using Optimum.Library;

namespace Optimum.Org.FunctionId
{
	class Reader : IdReaderNoDetails
	{
		public Reader(string label) : base(label) { }
	}
}
