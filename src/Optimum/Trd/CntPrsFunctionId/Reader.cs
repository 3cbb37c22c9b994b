/*
 * Labelled id reader bound to the CntPrsFunctions Detail activity through IdReader; it adds
 * nothing beyond its constructor.
 */
namespace Optimum.Trd.CntPrsFunctionId {
	using Library;
	using Trd.CntPrsFunctions;

	class Reader : IdReader<Detail> {
		public Reader(string label)
			: base(label) {
		}
	}
}
