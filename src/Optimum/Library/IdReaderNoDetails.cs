/*
 * Shows an IdValue's name and colour in a TextBox like IdReader, but offers no detail activity.
 */
namespace Optimum.Library {
	abstract class IdReaderNoDetails: TextBox {
		IdValue _value;

		public IdReaderNoDetails(string label): base(label, null, true) {
		}

		public IdValue Value {
			get {
				return _value;
			}
			set {
				_value = value;
				if (value != null) {
					base.Value = value.Name;
					BackColor = Tools.ToColor(value.Color);
				} else {
					base.Value = string.Empty;
					BackColor = null;
				}
			}
		}
	}
}
