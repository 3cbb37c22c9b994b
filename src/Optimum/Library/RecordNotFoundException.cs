/*
 * Exception that carries a fixed localized message for a missing record.
 */
using System;

namespace Optimum.Library {
	internal class RecordNotFoundException : Exception {
		public RecordNotFoundException()
			: base(Resx.Optimum.Library.RecordNotFoundException.xMessage) {

		}
	}
}
