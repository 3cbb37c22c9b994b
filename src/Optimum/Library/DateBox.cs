/*
 * Implements a text box for a date without time. It edits in the UI culture's short date pattern
 * and shows a separate display format when one is set. The text is parsed back into the value when
 * the box loses focus, and ShowChoice offers a calendar picker that writes into the text. The
 * value setter updates the text, so code and user edits both keep the text and the value in step.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using System;
using System.Globalization;
using Optimum.Library;
using OptimumDemo.Resx;

namespace Optimum.Library
{
    class DateBox : TextBox, IDisplayFormattable, IShowChoice
    {
        private string editingFormat, displayFormat;
        private DateTime? _value, storedValue;

        /// <summary>
        /// The full range defaults to 1900-01-01 through 2079-06-06, and the validation range
        /// starts equal to it; callers can narrow ValidMinValue and ValidMaxValue.
        /// </summary>
        public DateBox(string label, bool readOnly) : base(label, null, readOnly)
        {
            MinValue = new DateTime(1900, 1, 1);
            MaxValue = new DateTime(2079, 6, 6);
            ValidMinValue = MinValue;
            ValidMaxValue = MaxValue;
            editingFormat = CultureInfo.CurrentUICulture.DateTimeFormat.ShortDatePattern;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = null;
            try
            {
                view = base.OnCreateView(inflater, container, savedInstanceState);
                Box.InputType = InputTypes.ClassDatetime;
                // A value set before the view existed was not written to the box, because the
                // setter skips a null Box, so it is shown here.
                if (HasValue) Box.Text = Value.Value.ToString(DisplayFormat);
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
            return view;
        }

        /// <summary>
        /// On gaining focus the text switches to the editing format and is selected, so typing
        /// replaces it. On losing focus the text is parsed and redrawn in the display format, and
        /// unparseable text becomes empty with a null value.
        /// </summary>
        protected override void Box_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            try
            {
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
                    var newValue = ParseText();
                    if (newValue.HasValue) Box.Text = newValue.Value.ToString(DisplayFormat);
                    else Box.Text = string.Empty;
                    // The new value goes straight into _value, not through the setter, so the text
                    // just written is not written again. Only this user path raises ValueModified
                    // as well as ValueChanged; validation then runs and may throw, and the
                    // exception is shown as an error.
                    if (newValue != Value)
                    {
                        _value = newValue;
                        if (ValueChanged != null) ValueChanged.Invoke(this, new EventArgs());
                        if (ValueModified != null) ValueModified.Invoke(this, new EventArgs());
                        ValidateValue();
                    }
                }
            }
            catch (Exception ex)
            {
                Messaging.ShowError(ex);
            }
        }

        /// <summary>
        /// Focus is requested first so that the text written by Save is parsed when the box later
        /// loses focus. Save changes only the text, and Value follows on that focus loss. The
        /// picker starts at the parsed date, or today when the text is empty or unparseable.
        /// </summary>
        public void ShowChoice()
        {
            Box.RequestFocus();
            var value = ParseText();
            if (value == null) value = DateTime.Today.ToLocalTime();
            var datePicker = new DatePicker(Activity);
            datePicker.SpinnersShown = false;
            datePicker.DateTime = new DateTime(value.Value.Year, value.Value.Month, value.Value.Day);
            var innerLayout = new LinearLayout(Activity);
            innerLayout.SetGravity(GravityFlags.CenterHorizontal);
            innerLayout.AddView(datePicker);
            var dialog = new AlertDialog.Builder(Activity).Create();
            dialog.SetCanceledOnTouchOutside(true);
            dialog.SetView(innerLayout);
            dialog.SetButton(Texts.save, (_, _) =>
            {
                try
                {
                    Box.Text = datePicker.DateTime.ToString(editingFormat);
                }
                catch (Exception ex)
                {
                    Messaging.ShowError(ex);
                }
            });
            dialog.SetButton2(Texts.cancel, (_, _) =>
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
            // Takes a snapshot for RestoreValue; storedEnabled comes from the base class.
            storedValue = Value;
            storedEnabled = Enabled;
        }

        public override void RestoreValue()
        {
            // Restoring goes through the Value setter, so ValueChanged fires only if the restored
            // date differs from the current one.
            Value = storedValue;
            Enabled = storedEnabled;
        }

        public override void ClearValue()
        {
            Value = null;
        }

        /// <summary>
        /// Base validation runs first, then the range check. The message includes the label and the
        /// violated bound in the display format, and an exception is thrown instead of a boolean
        /// being returned.
        /// </summary>
        public override void ValidateValue()
        {
            base.ValidateValue();
            if (Value.HasValue)
            {
                if (Value.Value < ValidMinValue) throw new Exception(Tools.Arguments(Resx.Optimum.Library.DateBox.xDate_specified_in_field_0_is_earlyer_than_1, Label, ValidMinValue.ToString(DisplayFormat)));
                if (Value.Value > ValidMaxValue) throw new Exception(Tools.Arguments(Resx.Optimum.Library.DateBox.xDate_specified_in_field_0_is_later_than_1, Label, ValidMaxValue.ToString(DisplayFormat)));
            }
        }

        /// <summary>
        /// Returns null when the text is empty or not a date in the UI culture; callers treat that
        /// as no value.
        /// </summary>
        private DateTime? ParseText()
        {
            // Parsing uses the UI culture that formats the text and drops any time part, so
            // "3/4/2024 15:00" becomes midnight of that date.
            if (DateTime.TryParse(Box.Text, CultureInfo.CurrentUICulture, DateTimeStyles.None, out DateTime date)) return new DateTime(date.Year, date.Month, date.Day);
            return null;
        }

        /// <summary>
        /// Applies the Gregorian leap rule: 2024 and 2000 give February 29 days, while 1900 gives
        /// 28 because it is divisible by 100 but not by 400.
        /// </summary>
        private int GetDays(int year, int month)
        {
            var leap = (year % 4 == 0 && year % 100 != 0) || year % 400 == 0;
            if (month == 2) return leap ? 29 : 28;
            if (month == 4 || month == 6 || month == 9 || month == 11) return 30;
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
                // Any time part is dropped before comparing, so setting 15:00 on the current date
                // is not a change. Text is updated only when the view exists, and only
                // ValueChanged fires, not ValueModified.
                if (value.HasValue) value = new DateTime(value.Value.Year, value.Value.Month, value.Value.Day);
                if (value != _value)
                {
                    if (Box != null)
                    {
                        if (value.HasValue) Box.Text = value.Value.ToString(DisplayFormat);
                        else Box.Text = string.Empty;
                    }
                    _value = value;
                    if (ValueChanged != null) ValueChanged.Invoke(this, new EventArgs());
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
        /// When no display format is set, or it is set to a value without content, the editing
        /// format is used for display too.
        /// </summary>
        public string DisplayFormat
        {
            get
            {
                if (displayFormat.HasValue()) return displayFormat;
                return editingFormat;
            }
            set
            {
                displayFormat = value;
            }
        }
    }
}
