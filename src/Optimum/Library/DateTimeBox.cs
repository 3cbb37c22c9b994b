/*
 * Edits an optional date and time, kept to whole minutes, through the text box inherited from
 * TextBox and a pair of picker dialogs. While unfocused the box shows DisplayFormat; while focused
 * it shows editingFormat, which is the culture's short date and short time. Losing focus parses
 * the text and rewrites it. If the parsed value differs from the current one, it is stored,
 * ValueChanged and ValueModified are raised, and the value is checked against
 * ValidMinValue..ValidMaxValue. ShowChoice chains a date dialog into a time dialog, but both only
 * write editingFormat text into the box, so the value is committed at the next focus loss.
 */
using System;
using System.Globalization;
using AndroidX.Core.Widget;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Views;
using Android.Widget;
using Android.Text;
using Android.Text.Style;

namespace Optimum.Library
{
    internal class DateTimeBox : TextBox, IDisplayFormattable, IShowChoice
    {
        /// <summary>
        /// Culture short date pattern and short time pattern joined by a space, for example
        /// "M/d/yyyy h:mm tt" under en-US. It is used while focused, for picker output, and as the
        /// fallback for DisplayFormat.
        /// </summary>
        private string editingFormat;

        /// <summary>
        /// Optional unfocused format; when displayFormat.HasValue() is false, DisplayFormat returns
        /// editingFormat instead.
        /// </summary>
        private string displayFormat;

        /// <summary>
        /// Committed value. Focus loss writes it directly and raises ValueChanged and
        /// ValueModified; the Value setter raises only ValueChanged.
        /// </summary>
        private DateTime? _value = null;

        /// <summary>
        /// Snapshot written by StoreValue and read back by RestoreValue.
        /// </summary>
        private DateTime? storedValue;

        public DateTimeBox(string label, bool readOnly)
            : base(label, null, readOnly)
        {
            // Fixed outer bounds. The valid range starts equal to them, callers may narrow
            // ValidMinValue and ValidMaxValue, and ValidateValue enforces the narrowed range.
            MinValue = new DateTime(1900, 1, 1);
            MaxValue = new DateTime(2079, 6, 6, 23, 59, 59);
            ValidMinValue = MinValue;
            ValidMaxValue = MaxValue;

            var f = CultureInfo.CurrentUICulture.DateTimeFormat;

            editingFormat = f.ShortDatePattern + " " + f.ShortTimePattern;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = null;

            try
            {
                view = base.OnCreateView(inflater, container, savedInstanceState);

                Box.InputType = InputTypes.ClassDatetime;

                // The Value setter skips Box while the view does not exist yet, so a value set
                // earlier is written here in DisplayFormat.
                if (HasValue)
                    Box.Text = Value.Value.ToString(DisplayFormat);
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }

            return view;
        }

        protected override void Box_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            try
            {
                // Gaining focus switches to editingFormat and selects all text so that typing
                // replaces it; an empty value leaves the text unchanged.
                if (Box.HasFocus)
                {
                    if (HasValue)
                    {
                        Box.Text = Value.Value.ToString(editingFormat);
                        Box.SelectAll();
                    }
                }
                else
                {
                    // Text that cannot be parsed becomes null and the box is cleared, so
                    // unparseable input is discarded rather than kept.
                    var parsedValue = ParseText();

                    if (parsedValue.HasValue)
                        Box.Text = parsedValue.Value.ToString(DisplayFormat);
                    else
                        Box.Text = string.Empty;

                    // Nullable comparison, so null against null is equal and clearing an already
                    // empty box raises nothing. Likewise, retyping the same minute, e.g. 10:07
                    // over a stored 10:07:00, raises no events.
                    if (parsedValue != Value)
                    {
                        // Assigns the field rather than the setter, so the DisplayFormat text set
                        // just above stays and ValueChanged is raised only once, below.
                        _value = parsedValue;

                        if (ValueChanged != null)
                            ValueChanged(this, new EventArgs());

                        if (ValueModified != null)
                            ValueModified(this, new EventArgs());

                        // Runs after the events, so an out-of-range value is already stored when
                        // its exception reaches the catch below.
                        ValidateValue();
                    }
                }
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }

        public void ShowChoice()
        {
            // Focusing first means the text written by the dialogs is parsed and committed when
            // the box later loses focus.
            Box.RequestFocus();

            var parsedValue = ParseText();

            // Jeśli wpisana data nie do parsowania to przyjmuję datę dzisiejszą i domyślną godzinę pracy do pracy
            if (!parsedValue.HasValue)
            {
                // Only the Hour and Minute of this default are used; the seconds are set to zero.
                var dfl_wrk_str_time = Optimum.Wrk.Module.GetDflWrkStrTime();
                var today = DateTime.Today.ToLocalTime();
                parsedValue = new DateTime(today.Year, today.Month, today.Day, dfl_wrk_str_time.Value.Hour, dfl_wrk_str_time.Value.Minute, 0);
            }

            // The date picker receives only the date part; parsedValue's hour and minute travel
            // through the save closure into the time picker.
            var datePicker = new DatePicker(Activity)
            {
                SpinnersShown = false,
                DateTime = new DateTime(parsedValue.Value.Year, parsedValue.Value.Month, parsedValue.Value.Day),
            };

            var linearLayout = new LinearLayout(Activity);
            linearLayout.SetGravity(GravityFlags.CenterHorizontal);
            linearLayout.AddView(datePicker);

            // Created bare and configured afterwards; touching outside the dialog closes it
            // without changing the text.
            var dialog = new AlertDialog.Builder(Activity)
                .Create();

            dialog.SetCanceledOnTouchOutside(true);
            dialog.SetView(linearLayout);

            // Combines the picked date with the earlier hour and minute, writes that in
            // editingFormat, then opens the time picker. Cancelling the second dialog therefore
            // still leaves the new date in the text.
            dialog.SetButton(Texts.save, (a, c) =>
            {
                try
                {
                    var dateTime = new DateTime(datePicker.DateTime.Year, datePicker.DateTime.Month, datePicker.DateTime.Day, parsedValue.Value.Hour, parsedValue.Value.Minute, 0);
                    Box.Text = dateTime.ToString(editingFormat);
                    ShowTimePickerDialog(dateTime);
                }
                catch (Exception ex)
                {
                    Messaging.ShowError(ex);
                }
            });

            dialog.SetButton2(Texts.cancel, (a, c) =>
            {
                try
                {
                    dialog.Dismiss();
                }
                catch (Exception ex)
                {
                    Messaging.ShowError(ex);
                }
            });

            dialog.Show();
        }

        public void ShowTimePickerDialog(DateTime dateTime)
        {
            // A short time pattern containing the "tt" AM/PM designator gives a 12-hour picker
            // (en-US "h:mm tt"); a pattern such as "HH:mm" gives 24-hour.
            bool is24HourFormat = !CultureInfo.CurrentUICulture.DateTimeFormat.ShortTimePattern.Contains("tt");

            var timePicker = new TimePicker(Activity);
            timePicker.SetIs24HourView(Java.Lang.Boolean.ValueOf(is24HourFormat));

            // The hour and minute are Java Integer objects in this binding, hence ValueOf here and
            // the int casts on save.
            timePicker.CurrentHour = Java.Lang.Integer.ValueOf(dateTime.Hour);
            timePicker.CurrentMinute = Java.Lang.Integer.ValueOf(dateTime.Minute);

            var linearLayout = new LinearLayout(Activity);
            linearLayout.SetGravity(GravityFlags.CenterHorizontal);
            linearLayout.AddView(timePicker);

            var dialog = new AlertDialog.Builder(Activity)
                .Create();

            dialog.SetCanceledOnTouchOutside(true);
            dialog.SetView(linearLayout);

            dialog.SetButton(Texts.save, (a, c) =>
            {
                try
                {
                    // Keeps the date passed in and replaces only the hour and minute. Like the
                    // date dialog, it only sets text and leaves the commit to focus loss.
                    Box.Text = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, (int)timePicker.CurrentHour, (int)timePicker.CurrentMinute, 0).ToString(editingFormat);
                }
                catch (Exception ex)
                {
                    Messaging.ShowError(ex);
                }
            });

            dialog.SetButton2(Texts.cancel, (a, c) =>
            {
                try
                {
                    dialog.Dismiss();
                }
                catch (Exception ex)
                {
                    Messaging.ShowError(ex);
                }
            });

            dialog.Show();
        }

        public override void StoreValue()
        {
            // Pairs the value with the enabled state so that RestoreValue can put both back.
            storedValue = Value;
            storedEnabled = Enabled;
        }

        public override void RestoreValue()
        {
            // Goes through the setter, so Box text updates, and ValueChanged fires only if the
            // restored minute differs.
            Value = storedValue;
            Enabled = storedEnabled;
        }

        public override void ClearValue()
        {
            // The setter clears Box and raises ValueChanged only when a value was present.
            Value = null;
        }

        public override void ValidateValue()
        {
            // Base checks run first. A null value skips the range checks; otherwise the value must
            // lie within ValidMinValue..ValidMaxValue inclusive, and the message shows the broken
            // bound in DisplayFormat.
            base.ValidateValue();

            if (Value.HasValue)
            {
                if (Value < ValidMinValue)
                    throw new Exception(Tools.Arguments(Resx.Optimum.Library.DateTimeBox.xDate_and_time_specified_in_field_0_is_earlyer_than_1, Label, ValidMinValue.ToString(DisplayFormat)));

                if (Value > ValidMaxValue)
                    throw new Exception(Tools.Arguments(Resx.Optimum.Library.DateTimeBox.xDate_and_time_specified_in_field_0_is_later_than_1, Label, ValidMaxValue.ToString(DisplayFormat)));
            }
        }

        private DateTime? ParseText()
        {
            // Parses with the UI culture, the same culture that builds editingFormat, and drops
            // seconds and fractions. For example, "3/5/2024 14:07:45" under en-US becomes
            // 2024-03-05 14:07:00; empty or unparseable text gives null.
            if (DateTime.TryParse(Box.Text, CultureInfo.CurrentUICulture, DateTimeStyles.None, out DateTime result))
                return new DateTime(result.Year, result.Month, result.Day, result.Hour, result.Minute, 0);
            else
                return null;
        }

        /// <summary>
        /// Days in a month under Gregorian leap rules: 1900 gives February 28 days, 2000 and 2024
        /// give 29. Months 4, 6, 9 and 11 have 30 days and the rest have 31.
        /// </summary>
        private int GetDays(int year, int month)
        {
            bool isLeapYear = ((((year % 4) != 0) || ((year % 100) == 0)) && ((year % 400) != 0) ? false : true);

            if (month == 2)
                return isLeapYear ? 29 : 28;
            else if (month == 4 || month == 6 || month == 9 || month == 11)
                return 30;
            else
                return 31;
        }

        public DateTime? Value 
        { 
            get
            {
                return _value;
            }
            set
            { 
                // Truncates to whole minutes before comparing, so setting 10:07:30 while 10:07:00
                // is stored changes nothing and raises nothing.
                if (value.HasValue)
                    value = new DateTime(value.Value.Year, value.Value.Month, value.Value.Day, value.Value.Hour, value.Value.Minute, 0);

                // Only a real change rewrites Box and raises ValueChanged; ValueModified is left
                // to the focus-loss path.
                if (value != _value)
                {
                    if (Box != null) // box jest tworzony w OnCreateView
                        if (value.HasValue)
                            Box.Text = value.Value.ToString(DisplayFormat);
                        else
                            Box.Text = string.Empty;

                    _value = value;

                    if (ValueChanged != null)
                        ValueChanged(this, new EventArgs());
                }
            }
        } 

        public override bool HasValue { get { return Value.HasValue; } }
        public override string SqlValue { get { return Tools.ToSql(Value); } }

        public DateTime MinValue { get; private set; }
        public DateTime MaxValue { get; private set; }
        public DateTime ValidMinValue { get; set; }
        public DateTime ValidMaxValue { get; set; }

        /// <summary>
        /// Without an assigned format, the text looks the same focused and unfocused.
        /// </summary>
        public string DisplayFormat
        { 
            get
            {
                if (displayFormat.HasValue())
                    return displayFormat;
                else
                    return editingFormat;
            }
            // Does not reformat text already in Box; the new format appears at the next Value
            // change, focus loss or view creation.
            set
            {
                displayFormat = value;
            }
        }
    }
}
