/*
 * Edits a time of day on top of TextBox and keeps its own DateTime? value in place of the string
 * one. Every value is moved to 1 January 1900 with seconds dropped, so only hour and minute count.
 * Unfocused text uses DisplayFormat; focused text uses the culture's short time pattern. When the
 * box loses focus, ParseText turns the text into the committed value. ShowChoice writes a picked
 * time into the text, and the value changes only when focus later leaves the box.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using System.Globalization;

namespace Optimum.Library
{
	internal class TimeBox: TextBox, IDisplayFormattable, IShowChoice
	{
		private string editingFormat;
		private string displayFormat;
		private DateTime? _value;
		private DateTime? storedValue;

		public TimeBox(string label, bool readOnly): base(label, null, readOnly)
		{
			// MinValue and MaxValue cover the whole day of 1 January 1900. The valid bounds start
			// equal to them and callers may narrow them.
			MinValue = new DateTime(1900, 1, 1);
			MaxValue = new DateTime(1900, 1, 1, 23, 59, 59);
			ValidMinValue = MinValue;
			ValidMaxValue = MaxValue;

			editingFormat = CultureInfo.CurrentUICulture.DateTimeFormat.ShortTimePattern;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = null;

			try
			{
				view = base.OnCreateView(inflater, container, savedInstanceState);

				Box.InputType = InputTypes.ClassDatetime;
				if (HasValue)
					Box.Text = Value.Value.ToString(DisplayFormat);
			}
			catch (Exception ex) { Messaging.ShowError(ex); }

			return view;
		}

		protected override void Box_FocusChange(object sender, View.FocusChangeEventArgs e)
		{
			try
			{
				if (Box.HasFocus)
				{
					if (HasValue)
					{
						// While focused the text switches to the editing format, so whatever the
						// user edits can be parsed back by ParseText.
						Box.Text = Value.Value.ToString(editingFormat);
						Box.SelectAll();
					}
				}
				else
				{
					var newValue = ParseText();

					if (newValue != null)
						Box.Text = newValue.Value.ToString(DisplayFormat);
					else
						Box.Text = string.Empty;

					if (newValue != Value)
					{
						_value = newValue;

						if (ValueChanged != null) ValueChanged(this, new EventArgs());
						if (ValueModified != null) ValueModified(this, new EventArgs());
						ValidateValue();
					}
				}
			}
			catch (Exception ex) { Messaging.ShowError(ex); }
		}

		public void ShowChoice()
		{
			// Focus is taken first, so the focus loss that follows commits the text written by the
			// Save button.
			Box.RequestFocus();

			var dateTime = ParseText();

			if (dateTime == null)
				dateTime = DateTime.Now.ToLocalTime();

			// The picker uses the 24-hour view unless the culture's short time pattern has the
			// AM/PM designator "tt".
			var is24HourView = !CultureInfo.CurrentUICulture.DateTimeFormat.ShortTimePattern.Contains("tt");

			var timePicker = new TimePicker(Activity);
			timePicker.SetIs24HourView(Java.Lang.Boolean.ValueOf(is24HourView));

			timePicker.CurrentHour = Java.Lang.Integer.ValueOf(dateTime.Value.Hour);
			timePicker.CurrentMinute = Java.Lang.Integer.ValueOf(dateTime.Value.Minute);

			var layout = new LinearLayout(Activity);
			layout.SetGravity(GravityFlags.CenterHorizontal);
			layout.AddView(timePicker);

			var dialog = new AlertDialog.Builder(Activity).Create();
			dialog.SetCanceledOnTouchOutside(true);
			dialog.SetView(layout);
			dialog.SetButton(Texts.save, (a, c) =>
			{
				try
				{
					// Save only writes text, for example a picked 14:05 in the editing format;
					// Value changes once the box loses focus.
					Box.Text = new DateTime(1900, 1, 1, timePicker.CurrentHour.IntValue(), timePicker.CurrentMinute.IntValue(), 0).ToString(editingFormat);
				}
				catch (Exception ex) { Messaging.ShowError(ex); }
			});
			dialog.SetButton2(Texts.cancel, (a, c) =>
			{
				try
				{
					dialog.Dismiss();
				}
				catch (Exception ex) { Messaging.ShowError(ex); }
			});
			dialog.Show();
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
			base.ValidateValue();

			if (Value != null)
			{
				// Bounds are compared by hour and minute only. For example, a ValidMaxValue of
				// 17:30:45 becomes 17:30, so 17:31 throws.
				if (Value.Value < new DateTime(1900, 1, 1, ValidMinValue.Hour, ValidMinValue.Minute, 0))
					throw new Exception(Tools.Arguments(Resx.Optimum.Library.TimeBox.xTime_specified_in_field_0_is_earlyer_than_1, Label, ValidMinValue.ToString(DisplayFormat)));

				if (Value.Value > new DateTime(1900, 1, 1, ValidMaxValue.Hour, ValidMaxValue.Minute, 0))
					throw new Exception(Tools.Arguments(Resx.Optimum.Library.TimeBox.xTime_specified_in_field_0_is_later_than_1, Label, ValidMaxValue.ToString(DisplayFormat)));
			}
		}

		private DateTime? ParseText()
		{
			// Uses the UI culture that formats the text; any date part is ignored and unparseable
			// text yields null.
			if (DateTime.TryParse(Box.Text, CultureInfo.CurrentUICulture, DateTimeStyles.None, out var parsed))
				return new DateTime(1900, 1, 1, parsed.Hour, parsed.Minute, 0);
			else
				return null;
		}

		private int GetDays(int year, int month)
		{
			// This is the Gregorian rule, for example February 1900 has 28 days and February 2000
			// has 29.
			var isLeapYear = year % 4 == 0 && year % 100 != 0 || year % 400 == 0;

			if (month == 2)
			{
				if (isLeapYear)
					return 29;
				else
					return 28;
			}
			else if (month == 4 || month == 6 || month == 9 || month == 11)
				return 30;
			else
				return 31;
		}

		public DateTime? Value
		{
			get => _value;
			set
			{
				if (value != null)
					value = new DateTime(1900, 1, 1, value.Value.Hour, value.Value.Minute, 0);

				if (value != _value)
				{
					if (Box != null)						
						if (value != null)
							Box.Text = value.Value.ToString(DisplayFormat);
						else
							Box.Text = string.Empty;						
					_value = value;
					if (ValueChanged != null) ValueChanged(this, new EventArgs());
				}
			}
		}

		public override bool HasValue => Value != null;

		public DateTime MinValue { get; private set; }

		public DateTime MaxValue { get; private set; }

		public DateTime ValidMinValue { get; set; }

		public DateTime ValidMaxValue { get; set; }

		public string DisplayFormat
		{
			// When no display format is set, the editing format is shown.
			get => Tools.HasValue(displayFormat) ? displayFormat : editingFormat;
			set => displayFormat = value;
		}
	}
}
