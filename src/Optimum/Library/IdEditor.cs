/*
 * Lets a user pick a record by id through a text box. On focus loss, typed text is resolved by
 * asking the search columns for exact matches and then the final column for a partial match. An
 * ambiguous or failed lookup opens the browse activity B, whose returned Id ParseId turns into a
 * value. The chosen IdValue supplies the shown name and background colour, and Detail opens D for
 * it. Value changes raise ValueChanged and, for user changes, ValueModified.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.OS;
using Android.Content;
using Android.Views;
using Android.Widget;

using AndroidX.Activity.Result;
using AndroidX.Activity.Result.Contract;
using AndroidX.Fragment.App;

namespace Optimum.Library {
	abstract class IdEditor<B, D>: TextBox, IShowChoice, IDetail where B: IBrowse where D: DetailActivity {
		ActivityResultLauncher resultLauncher;
		IdValue _value;
		int? storedValue;
		List<IdEditorSearchColumn> searchColumns;
		IdEditorFinalSearchColumn finalSearchColumn;

		protected abstract List<IdEditorSearchColumn> CreateSearchColumns();

		protected abstract IdValue ParseId(int? id);

		public IdEditor(string label): base(label, null, false) {
			// Registered in the constructor, as AndroidX needs launchers registered before the
			// fragment is created. An OK result reads the Id extra, -1 when absent, and sets the
			// value; other result codes leave it unchanged.
			resultLauncher = RegisterForActivityResult(new ActivityResultContracts.StartActivityForResult(), new ActivityResultCallback((ActivityResult result) => {
				try {
					if (result.ResultCode == Tools.ToInt(Android.App.Result.Ok)) {
						_value = ParseId(result.Data.GetIntExtra("Id", -1));
						if (_value != null) {
							Box.Text = _value.Name;
							BackColor = Tools.ToColor(_value.Color);
						} else {
							Box.Text = string.Empty;
							BackColor = null;
						}
						if (ValueChanged != null)
							ValueChanged(this, new EventArgs());
						if (ValueModified != null)
							ValueModified(this, new EventArgs());
						ValidateValue();
					}
				} catch (Exception ex) {
					Messaging.ShowError(ex);
				}
			}));
			searchColumns = CreateSearchColumns();
			// Exactly one search column must be the final column, since ParseText runs its partial
			// search last.
			if(searchColumns.Where(x => x is IdEditorFinalSearchColumn).Count() != 1)
				throw new Exception("columns.Where(x => x is IdEditorFinalSearchColumn).Count() != 1");
			finalSearchColumn = searchColumns.First(x => x is IdEditorFinalSearchColumn) as IdEditorFinalSearchColumn;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
			View view = null;
			try {
				view = base.OnCreateView(inflater, container, savedInstanceState);
				// Re-applies a value set before the view existed, since the Value setter skips the
				// box while it is null.
				if(HasValue) {
					Box.Text = _value.Name;
					BackColor = Tools.ToColor(_value.Color);
				}
			}
			catch(Exception ex) {
				Messaging.ShowError(ex);
			}
			return view;
		}

		protected override void Box_FocusChange(object sender, View.FocusChangeEventArgs e) {
			try {
				if(Box.HasFocus) {
					if (HasValue)
						Box.SelectAll();
				}
				else {
					IdValue value = ParseText();
					if (value != null) {
						Box.Text = value.Name;
						BackColor = Tools.ToColor(value.Color);
					} else {
						Box.Text = string.Empty;
						BackColor = null;
					}
					// IdValue equality compares ids only, so retyping the same record's name
					// raises no events.
					if (value != _value) {
						_value = value;
						if (ValueChanged != null)
							ValueChanged(this, new EventArgs());
						if (ValueModified != null)
							ValueModified(this, new EventArgs());
						ValidateValue();
					}
				}
			}
			catch (Exception ex) {
				Messaging.ShowError(ex);
			}
		}

		public virtual void ShowChoice() {
			Box.RequestFocus();
			OpenBrowseActivity();
		}

		void OpenBrowseActivity() {
			Intent intent = new Intent(Activity, typeof(B));
			// The typed text becomes the browse activity's starting search; SqlIdEditor also
			// passes its SqlWhere filter.
			intent.PutExtra("SearchText", Box.Text.ToStr(""));
			if(this is SqlIdEditor<B, D>)
				intent.PutExtra("SqlWhere", ((SqlIdEditor<B, D>)this).SqlWhere);
			resultLauncher.Launch(intent);
		}

		public void Detail() {
			if (HasValue) {
				Intent intent = new Intent(Activity, typeof(D));
				intent.PutExtra("Id", Value.Value);
				StartActivity(intent);
			}
		}

		/// <summary>
		/// Keeps the id and enabled state so RestoreValue can put both back.
		/// </summary>
		public override void StoreValue() {
			storedValue = Value;
			storedEnabled = Enabled;
		}

		public override void RestoreValue() {
			Value = storedValue;
			Enabled = storedEnabled;
		}

		public override void ClearValue() {
			Value = null;
		}

		/// <summary>
		/// Columns are tried in list order, and the first with exactly one exact match wins, while
		/// several exact matches open the browse activity at once. For example, with text Ab, no
		/// exact matches and two partial matches, the browse activity starts searching Ab and null
		/// is returned, so the box is cleared.
		/// </summary>
		IdValue ParseText() {
			if(Box.Text.HasValue()) {
				List<IdValue> values;
				foreach(IdEditorSearchColumn column in searchColumns) {
					values = column.SearchExactMatch(Box.Text.ToStr());
					if (values.Count == 1)
						return values[0];
					else if(values.Count > 1) {
						OpenBrowseActivity();
						return null;
					}
				}
				values = finalSearchColumn.SearchPartialMatch(Box.Text.ToStr());
				if (values.Count == 1) {
					return values[0];
				}
				else {
					OpenBrowseActivity();
					return null;
				}
			}
			else
				return null;
		}

		public int? Value {
			get {
				if (_value != null)
					return _value.Id;
				else
					return null;
			}
			// Goes through ParseId and raises only ValueChanged, not ValueModified, and only when
			// the id differs.
			set {
				IdValue v = ParseId(value);
				if (v != _value) {
					if(Box != null) {
						if (v != null) {
							Box.Text = v.Name;
							BackColor = Tools.ToColor(v.Color);
						} else {
							Box.Text = string.Empty;
							BackColor = null;
						}
					}
					_value = v;
					if (ValueChanged != null)
						ValueChanged(this, new EventArgs());
				}
			}
		}

		public string Name {
			get {
				if (_value != null)
					return _value.Name;
				else
					return null;
			}
		}

		public override bool HasValue { get { return Value != null; } }
		public override string SqlValue { get { return Value.ToSql(); } }
		/// <summary>
		/// A disabled editor yields the SQL literal null whatever its value.
		/// </summary>
		public override string OptionalSqlValue { get { return Enabled ? SqlValue : "null"; } }
	}

	/// <summary>
	/// A source of records matching text exactly; ParseText treats one hit as the answer and
	/// several as ambiguous.
	/// </summary>
	abstract class IdEditorSearchColumn {
		public abstract List<IdValue> SearchExactMatch(string text);
	}

	abstract class IdEditorFinalSearchColumn: IdEditorSearchColumn {
		public abstract List<IdValue> SearchPartialMatch(string text);
	}
}
