/*
 * Labelled id reader bound to the CntPrsGroups Detail activity through IdReader; it adds nothing
 * beyond its constructor.
 */
namespace Optimum.Trd.CntPrsGroupId {
	using Library;
	using Trd.CntPrsGroups;

	class Reader : IdReader<Detail> {
		public Reader(string label)
			: base(label) {
		}
	}
}
