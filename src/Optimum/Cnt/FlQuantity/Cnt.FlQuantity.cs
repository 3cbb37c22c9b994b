/*
 * Numeric boxes for the dtFlQuantity type, an editable one and a read-only-flagged one, both
 * showing R.measure as their unit.
 */
using Optimum.Library;
using R = Optimum.Cnt.Resources.Strings;

namespace Optimum.Cnt.FlQuantity {
	class Editor : DbNumericBox {
		public Editor(string label) : base(label, "dtFlQuantity", false) {
			Measure = R.measure;
		}
	}
	class Reader : DbNumericBox {
		public Reader(string label) : base(label, "dtFlQuantity", true) {
			Measure = R.measure;
		}
	}
}
