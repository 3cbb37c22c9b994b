/*
 * Text box reader that passes its label, the key "dtCntPrsFncName" and a true flag to DbTextBox.
 */
namespace Optimum.Trd.CntPrsFncName {
	using Library;
	using Optimum;
    using Optimum.Etc;

	class Reader : DbTextBox {
		public Reader(string label)
			: base(label, "dtCntPrsFncName", true) {
		}
	}
}
