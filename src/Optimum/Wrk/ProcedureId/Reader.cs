/*
 * Id reader for procedures that only passes its label to the base.
 */
namespace Optimum.Wrk.ProcedureId
{
	class Reader : Library.IdReaderNoDetails
	{
		public Reader(string label)
			: base(label)
		{
		}
	}
}
