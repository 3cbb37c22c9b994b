/*
 * Lets the user pick one entry from a fixed list of strings, and stores the choice as a nullable
 * index into that list. The fragment builds an AutoCompleteTextView whose adapter reads its rows
 * from an AdapterFilter. Typing narrows the drop-down by case-insensitive prefix. Typed text
 * becomes an index only when focus leaves the box, through a case-insensitive exact match; text
 * that matches nothing clears the value. The Optional, Enabled, BackColor, Notable and Value
 * setters all call SetBackColor, which does nothing until OnCreateView has created Box.
 */
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Core.Widget;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Optimum.Library {
	internal class OptionEditor : EditorFragment, IShowChoice {
		private string _label;
		private bool _readOnly;
		private bool _compact;
		private bool _optional;
		private bool _enabled;
		private Color? _backColor;
		private bool _notable;
		/// <summary>
		/// Index into options, or null when nothing is chosen; the Value setter keeps it within
		/// 0..options.Length-1.
		/// </summary>
		private int? _value;

		private string[] options;

		/// <summary>
		/// Snapshot taken by StoreValue and put back by RestoreValue.
		/// </summary>
		private int? storedValue;
		private bool storedEnabled;

		/// <summary>
		/// The label must have a value, and options must be non-null, non-empty and contain no
		/// entry without a value. Duplicates are accepted, and ParseText resolves them to the first
		/// index.
		/// </summary>
		public OptionEditor(string label, bool readOnly, string[] options) {
			if (!label.HasValue())
				throw new ArgumentNullException("label");
			if (options == null)
				throw new ArgumentNullException("options");
			if (!options.Any())
				throw new ArgumentException("!options.Any()");
			if (options.Any(x => !x.HasValue()))
				throw new ArgumentException("options.Any(x => !x.HasValue())");

			_label = label;
			_readOnly = readOnly;
			_enabled = true;
			this.options = options;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) {
			try {
				Box = new AutoCompleteTextView(Activity);
				Box.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
				TextViewCompat.SetTextAppearance(Box, Android.Resource.Style.TextAppearanceMedium);
				Box.ImeOptions = ImeAction.Next;
				// The drop-down starts filtering after a single typed character.
				Box.Threshold = 1;
				adapter = new OptionAdapter(this, options);
				Box.Adapter = adapter;
				Box.Focusable = !ReadOnly;
				Box.SetSelectAllOnFocus(true);
				Box.SetSingleLine(true);

				Box.TextChanged += Box_TextChanged;
				Box.FocusChange += Box_FocusChange;

				// Compact comes only from a PageActivity host; under any other activity it stays
				// false.
				if (Activity is PageActivity pa)
					_compact = pa.Compact;

				if (Compact)
					Box.SetPadding(0, 0, 0, 0);
				else {
					int p = Tools.Dp2Px(Resources, 4);
					Box.SetPadding(p, p, p, p);
				}

				// Each self-assignment reruns its setter now that Box exists, so state set before
				// the view was built reaches the widget.
				Optional = Optional;
				Enabled = Enabled;
				BackColor = BackColor;
				Value = Value;
			} catch (Exception x) {
				Messaging.ShowError(x);
			}

			return Box;
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState) {
			try {
				base.OnViewCreated(view, savedInstanceState);
				// The box text is written here because the Value setter returns early when given
				// its current value.
				if (Value.HasValue)
					Box.Text = options[Value.Value];
				else
					Box.Text = string.Empty;
			} catch (Exception x) {
				Messaging.ShowError(x);
			}
		}

		/// <summary>
		/// The background colour depends on whether the box has text, so it is recomputed on every
		/// edit.
		/// </summary>
		private void Box_TextChanged(object sender, TextChangedEventArgs e) {
			try {
				SetBackColor();
			} catch (Exception x) {
				Messaging.ShowError(x);
			}
		}

		/// <summary>
		/// Gaining focus selects the whole text when a value exists, so typing replaces it. Losing
		/// focus parses the text and rewrites the box with the option's own spelling, or clears it.
		/// Example: with options {"Red","Green"}, typing "green" gives index 1 and the box shows
		/// "Green"; typing "gre" gives null and an empty box.
		/// </summary>
		protected virtual void Box_FocusChange(object sender, View.FocusChangeEventArgs e) {
			try {
				if (Box.HasFocus) {
					if (HasValue)
						Box.SelectAll();
				} else {
					int? newValue = this.ParseText();
					if (newValue.HasValue)
						Box.Text = options[newValue.Value];
					else
						Box.Text = string.Empty;

					if (newValue != Value) {
						// The field is written directly, so the setter's ValueChanged is not
						// raised a second time. In this class ValueModified is raised only on this
						// user-edit path.
						_value = newValue;
						ValueChanged?.Invoke(this, new EventArgs());
						ValueModified?.Invoke(this, new EventArgs());
						ValidateValue();
					}
				}
			} catch (Exception x) {
				Messaging.ShowError(x);
			}
		}

		/// <summary>
		/// Resets the filter to the full list so an earlier prefix does not narrow the drop-down,
		/// then opens it.
		/// </summary>
		public void ShowChoice() {
			Box.RequestFocus();
			adapter.adapterFilter.ShowAllOptions();
			Box.ShowDropDown();
		}

		public override void StoreValue() {
			storedValue = Value;
			storedEnabled = Enabled;
		}

		/// <summary>
		/// Goes through the setters, so the range check, box update and events all run.
		/// </summary>
		public override void RestoreValue() {
			Value = storedValue;
			Enabled = storedEnabled;
		}

		public override void ClearValue() {
			Value = null;
		}

		public override void ValidateValue() {
		}

		/// <summary>
		/// Builds a new rounded GradientDrawable on each call. Text colour follows this priority:
		/// Notable first, then enabled, then disabled.
		/// </summary>
		protected void SetBackColor() {
			if (Box != null) {
				GradientDrawable d = new GradientDrawable();
				d.SetCornerRadius(Tools.Dp2Px(Resources, Tools.CornerRadiusDP));
				d.SetColor(GetDefaultBackColor(BackColor, Compact, Enabled, ReadOnly, Optional, Box.Text.HasValue()).ToAndroid());
				Box.Background = d;

				if (Notable)
					Box.SetTextColor(Colors.TextNotable.ToAndroid());
				else if (Enabled)
					Box.SetTextColor(Colors.TextDefault.ToAndroid());
				else
					Box.SetTextColor(Colors.TextDisabled.ToAndroid());
			}
		}

		protected AutoCompleteTextView Box { get; private set; }

		public override string Label {
			get { return _label; }
		}

		public override bool ReadOnly {
			get { return _readOnly; }
		}

		public override bool Compact {
			get { return _compact; }
		}

		public override bool Optional {
			get { return _optional; }
			set {
				_optional = value;
				SetBackColor();
			}
		}

		/// <summary>
		/// The box is enabled and focusable only when the editor is enabled and not read-only.
		/// EnabledChanged fires on every assignment, even when the value is unchanged.
		/// </summary>
		public override bool Enabled {
			get {
				return _enabled;
			} set {
				_enabled = value;
				if (Box != null)
					Box.Enabled = Box.Focusable = Box.FocusableInTouchMode = (!ReadOnly && Enabled);
				SetBackColor();
				EnabledChanged?.Invoke(this, new EventArgs());
			}
		}

		public override Color? BackColor {
			get {
				return _backColor;
			}
			set {
				_backColor = value;
				SetBackColor();
			}
		}

		public bool Notable {
			get { return _notable; }
			set {
				_notable = value;
				SetBackColor();
			}
		}

		/// <summary>
		/// Lowercases both sides and looks for an exact match. Empty text, or text matching no
		/// option, gives null.
		/// </summary>
		private int? ParseText() {
			int ix = -1;

			if (Box.Text.HasValue())
				ix = Array.IndexOf(options.Select(s => s.ToLowerInvariant()).ToArray(), Box.Text.ToStr().ToLowerInvariant());

			if (ix != -1)
				return ix;
			else
				return null;
		}

		/// <summary>
		/// Accepts null or 0..options.Length-1; with three options, 2 is stored and 3 throws
		/// ArgumentOutOfRangeException. Assigning the current value does nothing and raises no
		/// event.
		/// </summary>
		public int? Value {
			get { return _value; }
			set {
				if (value != _value) {
					if (value.HasValue) {
						if (value < 0)
							throw new ArgumentOutOfRangeException("Value");

						if (value > options.Length - 1)
							throw new ArgumentOutOfRangeException("Value");
					}

					_value = value;

					if (Box != null) {
						if (_value.HasValue)
							Box.Text = options[_value.Value];
						else
							Box.Text = string.Empty;
					}

					SetBackColor();
					ValueChanged?.Invoke(this, new EventArgs());
				}
			}
		}

		public string Text {
			get {
				return HasValue ? options[Value.Value] : null;
			}
		}

		public override bool HasValue {
			get { return Value.HasValue; }
		}

		public override string SqlValue {
			get { return Tools.ToSql(Value); }
		}

		/// <summary>
		/// When the editor is disabled, returns the literal "null" whatever value is stored.
		/// </summary>
		public override string OptionalSqlValue {
			get { return Enabled ? SqlValue : "null"; }
		}

		public override string ReportParameterValue {
			get { return Text; }
		}

		private OptionAdapter adapter;
		/// <summary>
		/// Count, the indexer and GetView all read adapterFilter.options, so they show the last
		/// published filter result. The filter is created on the first access to Filter.
		/// </summary>
		private class OptionAdapter : BaseAdapter<string>, IFilterable {
			private OptionEditor parent;
			private string[] options;
			public AdapterFilter adapterFilter;

			public OptionAdapter(OptionEditor parent, string[] options) {
				this.parent = parent;
				this.options = options;
			}

			public override long GetItemId(int position) {
				return position;
			}

			public override View GetView(int position, View view, ViewGroup parent) {
				try {
					if (view == null)
						view = this.parent.Activity.LayoutInflater.Inflate(Android.Resource.Layout.SimpleSpinnerDropDownItem, null);

					// Sets a 13dp top and bottom padding on each row and keeps the row's own left
					// and right padding.
					int vpadding = Tools.Dp2Px(this.parent.Resources, 13);
					TextView textView = view.FindViewById<TextView>(Android.Resource.Id.Text1);
					textView.SetPadding(textView.PaddingLeft, vpadding, textView.PaddingRight, vpadding);
					textView.Text = adapterFilter.options[position];

					return view;
				} catch (Exception x) {
					// On failure the error is shown and an empty View is returned in place of the
					// row.
					Messaging.ShowError(x);
					return new View(Android.App.Application.Context);
				}
			}

			public override string this[int position] {
				get {
					return adapterFilter.options[position];
				}
			}

			public override int Count {
				get {
					return adapterFilter.options.Count();
				}
			}

			public Filter Filter {
				get {
					if (adapterFilter == null)
						adapterFilter = new AdapterFilter(options);

					return adapterFilter;
				}
			}
		}

		/// <summary>
		/// allOptions always holds the full list; options holds the subset currently shown and is
		/// replaced when results are published.
		/// </summary>
		private class AdapterFilter : Filter {
			private string[] allOptions;
			public string[] options;

			public AdapterFilter(string[] options) {
				allOptions = this.options = options;
			}

			/// <summary>
			/// Keeps the items whose lowercase text starts with the lowercase constraint; a null or
			/// empty constraint keeps them all. Example: "gr" over {"Green","Grey","Red"} gives
			/// {"Green","Grey"}.
			/// </summary>
			protected override FilterResults PerformFiltering(Java.Lang.ICharSequence constraint) {
				List<string> filteredOptions = new List<string>();

				if (constraint != null && constraint.Length() > 0) {
					foreach (string item in allOptions)
						if (item.ToLower().StartsWith(constraint.ToString().ToLower()))
							filteredOptions.Add(item);
				}
				else {
					filteredOptions = allOptions.ToList();
				}

				return new FilterResults {
					Values = filteredOptions.ToArray(),
					Count = filteredOptions.Count()
				};
			}

			protected override void PublishResults(Java.Lang.ICharSequence constraint, FilterResults results) {
				options = (string[])results.Values;
			}

			/// <summary>
			/// Builds a full-list result without running PerformFiltering.
			/// </summary>
			public void ShowAllOptions() {
				FilterResults results = new FilterResults {
					Values = allOptions,
					Count = allOptions.Count()
				};

				// The base helper hands the text on to this override, so options is replaced by
				// the full list here.
				base.PublishResults(string.Empty, results);
			}
		}
	}
}
