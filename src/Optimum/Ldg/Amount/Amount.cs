/*
 * Numeric box controls bound to the dtAmount type. Reader is always read-only, and Editor is
 * editable unless readOnly is passed.
 */
using Optimum.Library;

namespace Optimum.Ldg.Amount
{

	class Editor : DbNumericBox
	{
		public Editor(string label) : base(label, "dtAmount", false) {}
		public Editor(string label, bool readOnly) : base(label, "dtAmount", readOnly) {}
	}

	class Reader : DbNumericBox
	{
		public Reader(string label) : base(label, "dtAmount", true) {}
	}

}
