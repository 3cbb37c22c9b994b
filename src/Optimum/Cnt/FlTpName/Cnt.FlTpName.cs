/*
 * Text box bound to the dtFlTpName data type, flagged like other readers.
 */
using Optimum.Library;
using R = Optimum.Cnt.Resources.Strings;

namespace Optimum.Cnt.FlTpName {
	class Reader : DbTextBox {
		public Reader(string label) : base(label, "dtFlTpName", true) {
		}
	}
}
