/*
 * Shows an IdValue's name and colour in a TextBox and opens detail activity D for its Id on
 * request; a null value clears the text and colour.
 */
using Android.Content;
using Android.Views;

namespace Optimum.Library {
	abstract class IdReader<D>: TextBox, IDetail where D: DetailActivity {
		IdValue _value;

		public IdReader(string label): base(label, null, true) {
		}

		public IdValue Value {
			get {
				return _value;
			}
			set {
				_value = value;
				if(value != null) {
					base.Value = value.Name;
					BackColor = Tools.ToColor(value.Color);
				}
				else {
					base.Value = string.Empty;
					BackColor = null;
				}
			}
		}

		public virtual void Detail() {
			if (HasValue) {
				Intent intent = new Intent(Activity, typeof(D));
				intent.PutExtra("Id", Value.Id);
				StartActivity(intent);
			}
		}
	}
}
