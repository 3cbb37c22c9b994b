/*
 * Text box reader that passes its label, the key "dtCntPrsGrpName" and a true flag to DbTextBox.
 */
namespace Optimum.Trd.CntPrsGrpName {
	using Library;
	using Optimum;
    using Optimum.Etc;

	class Reader : DbTextBox {
		public Reader(string label)
			: base(label, "dtCntPrsGrpName", true) {
		}
	}
}
