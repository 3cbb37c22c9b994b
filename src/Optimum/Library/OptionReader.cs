/*
 * A TextBox that shows one of a fixed list of strings chosen by index. Setting Value writes the
 * matching string, or "" for null, into the base value; an index outside the list throws before
 * anything changes.
 */
using System;

namespace Optimum.Library {
	internal abstract class OptionReader : TextBox {
		private string[] options;
		private int? _value;

		public OptionReader(string label, string[] options)
			: base(label, 100, true) {
			this.options = options;
		}

		public int? Value {
			get {
				return _value;
			}
			set {
				if (value.HasValue) {
					if (value.Value < 0 || value.Value >= options.Length)
						throw new ArgumentException("value.Value < 0 || value.Value >= options.Length".Arguments(options.Length - 1));
					_value = value.Value;
					base.Value = options[value.Value];
				} else {
					_value = value;
					base.Value = "";
				}
			}
		}
	}
}
