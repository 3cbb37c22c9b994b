/*
 * Edits a string value in an EditText that it creates itself. The value lives in _value, and
 * setting Value pushes it into the box. Text the user types is committed only when the box loses
 * focus, which then raises ValueChanged and ValueModified and runs ValidateValue. The Optional,
 * Enabled, BackColor and Notable setters repaint through SetBackColor, which does nothing until
 * OnCreateView has created the box. StoreValue and RestoreValue save and restore both the value
 * and the enabled state.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Widget;
using Color = Android.Graphics.Color;

namespace Optimum.Library
{
	internal class TextBox: EditorFragment
	{
		private string _label;
		private int? maxLength;
		private bool _readOnly;
		private bool _compact;
		private bool _optional;
		private bool _enabled;
		private System.Drawing.Color? _backColor;
		private bool _multiline;
		private bool _notable;

		private string _value;
		private string storedValue;
		protected bool storedEnabled;

		public TextBox(string label, int? maxLength, bool readOnly)
		{
			// A label is required; one that fails the Tools.HasValue check throws.
			if (!Tools.HasValue(label))
				throw new ArgumentNullException(nameof(label));

			this.maxLength = maxLength;
			_label = label;
			_readOnly = readOnly;
			_enabled = true;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			try
			{
				Box = new EditText(Activity);
				Box.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
				TextViewCompat.SetTextAppearance(Box, Android.Resource.Style.TextAppearanceMedium);
				Box.Gravity = GravityFlags.Top;
				Box.SetSelectAllOnFocus(true);

				Box.TextChanged += Box_TextChanged;
				Box.FocusChange += Box_FocusChange;

				if (maxLength.HasValue)
					Box.SetFilters(new IInputFilter[] { new InputFilterLengthFilter(maxLength.Value) });

				if (Activity is PageActivity)
					_compact = ((PageActivity)Activity).Compact;

				if (Compact)
					Box.SetPadding(0, 0, 0, 0);
				else
				{
					int padding = Tools.Dp2Px(Resources, 4);
					Box.SetPadding(padding, padding, padding, padding);
				}

				// Each property is assigned to itself so its setter runs again now that Box
				// exists, applying settings made before the view was created.
				Optional = Optional;
				Enabled = Enabled;
				BackColor = BackColor;
				Multiline = Multiline;
				Box.Text = Value;
			}
			catch (Exception ex) { Messaging.ShowError(ex); }

			return Box;
		}

		private void Box_TextChanged(object sender, Android.Text.TextChangedEventArgs e)
		{
			try
			{
				// The background is repainted on every text change because its colour depends on
				// whether the box currently has text.
				SetBackColor();
			}
			catch (Exception ex) { Messaging.ShowError(ex); }
		}

		protected virtual void Box_FocusChange(object sender, View.FocusChangeEventArgs e)
		{
			try
			{
				if (Box.HasFocus)
				{
					if (HasValue)
						Box.SelectAll();
				}
				else
				{
					// When focus is lost, the text is normalised through Tools.ToStr, and the box
					// is cleared if nothing is left.
					string newValue = Tools.ToStr(Box.Text);

                    if (Tools.HasValue(newValue))
                        Box.Text = newValue;
                    else
                        Box.Text = string.Empty;

					// Unlike the Value setter, this user-edit path also raises ValueModified.
					// ValidateValue runs after _value is set, so a value that fails validation
					// stays stored while the catch block shows the error.
					if (newValue != Value)
					{
						_value = newValue;

						ValueChanged?.Invoke(this, new EventArgs());
						ValueModified?.Invoke(this, new EventArgs());
						ValidateValue();
					}
				}
			}
			catch (Exception ex) { Messaging.ShowError(ex); }
		}

		public override void StoreValue()
		{
			storedValue = Value;
			storedEnabled = Enabled;
		}

		public override void RestoreValue()
		{
			Value = storedValue;
			Enabled = storedEnabled;
		}

		public override void ClearValue()
		{
			Value = null;
		}

		public override void ValidateValue()
		{
		}

		protected void SetBackColor()
		{
			if (Box != null)
			{
				GradientDrawable gb = new GradientDrawable();
				gb.SetCornerRadius(Tools.Dp2Px(Resources, Tools.CornerRadiusDP));
				// The fill colour depends on BackColor, Compact, Enabled, ReadOnly, Optional and
				// whether the box has text; the corner radius is converted from dp to pixels.
				gb.SetColor(Tools.ToAndroid(GetDefaultBackColor(BackColor, Compact, Enabled, ReadOnly, Optional, Tools.HasValue(Box.Text))));
				Box.Background = gb;

				// For text colour, Notable takes priority over Enabled, and a control that is
				// neither gets the disabled colour.
				if (Notable)
					Box.SetTextColor(Tools.ToAndroid(Colors.TextNotable));
				else if (Enabled)
					Box.SetTextColor(Tools.ToAndroid(Colors.TextDefault));
				else
					Box.SetTextColor(Tools.ToAndroid(Colors.TextDisabled));
			}
		}

		protected EditText Box { get; private set; }

		public override string Label => _label;

		public override bool ReadOnly => _readOnly;

		public override bool Compact => _compact;

		public override bool Optional
		{
			get => _optional;
			set
			{
				_optional = value;
				SetBackColor();
			}
		}

		public override bool Enabled
		{
			get => _enabled;
			set
			{
				_enabled = value;
				if (Box != null)
					Box.Focusable = Box.FocusableInTouchMode = Box.Enabled = !ReadOnly && Enabled;
				SetBackColor();
				EnabledChanged?.Invoke(this, new EventArgs());
			}
		}

		public override System.Drawing.Color? BackColor
		{
			get => _backColor;
			set
			{
				_backColor = value;
				SetBackColor();
			}
		}

		public bool Multiline
		{
			get => _multiline;
			set
			{
				_multiline = value;
				if (Box != null)
					if (!ReadOnly)
					{
						Box.SetMinLines(_multiline ? 2 : 1);
						Box.SetSingleLine(!_multiline);
					}
					else
					{
						Box.SetMinLines(0);
						Box.SetSingleLine(false);
					}
			}
		}

		public bool Notable
		{
			get => _notable;
			set
			{
				_notable = value;
				SetBackColor();
			}
		}

		public string Value
		{
			get => _value;
			set
			{
				// The value is normalised before the comparison, so assigning an equivalent value
				// changes nothing and raises no event.
				value = Tools.ToStr(value);

				if (value != _value)
				{
					if (Box != null)
						if (Tools.HasValue(value))
							Box.Text = value;
						else
							Box.Text = String.Empty;
					
					_value = value;

					ValueChanged?.Invoke(this, new EventArgs());
				}
			}
		}

		public override bool HasValue => Tools.HasValue(Value);

		public override string SqlValue => Tools.ToSql(Value);

		/// <summary>
		/// A disabled control contributes the SQL literal null instead of its value.
		/// </summary>
		public override string OptionalSqlValue => Enabled ? SqlValue : "null";

		public override string ReportParameterValue => Value;
	}
}
