/*
 * Text box reader that passes its label, the key "dtCntPrsGrpFllCode" and a true flag to
 * DbTextBox.
 */
namespace Optimum.Trd.CntPrsGrpFllCode {
	using Library;
	using Optimum;
    using Optimum.Etc;

	class Reader : DbTextBox {
		public Reader(string label)
			: base(label, "dtCntPrsGrpFllCode", true) {
		}
	}
}
