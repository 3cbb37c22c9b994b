/*
 * A text box for decimal numbers with fixed counts of whole and fraction digits, an allowed range
 * and an optional unit shown after the number. The value in _value is rounded half away from zero
 * to the fraction digits. While focused, the box shows it in an editing format; otherwise it shows
 * the display format with the unit. Losing focus parses the text, stores it, raises the change
 * events and validates the range. ShowChoice offers an integer picker that writes back into the
 * focused box.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.OS;
using Android.Content;

namespace Optimum.Library
{
    class NumericBox : TextBox, IDisplayFormattable, IShowChoice
    {
        public EventHandler MeasureChanged;

        private string editingFormat;
        private string displayFormat;
        /// <summary>
        /// DisplayFormat with the unit appended. It stays null until DisplayFormat or Measure is
        /// set, and until then decimal formatting falls back to the general format.
        /// </summary>
        private string displayFormatMeasured;
        private string measure;
        private int wholeDigits;
        private int fractionDigits;
        private decimal? _value;
        private decimal? storedValue;

        /// <summary>
        /// Requires both counts to be non-negative, at least one digit overall and at most 27 in
        /// total; otherwise it throws ArgumentException.
        /// </summary>
        public NumericBox(string label, int wholeDigits, int fractionDigits, bool readOnly) :
            base(label, null, readOnly)
        {
            if (wholeDigits < 0)
                throw new ArgumentException("wholeDigits < 0");
            if (fractionDigits < 0)
                throw new ArgumentException("fractionDigits < 0");
            if (wholeDigits + fractionDigits == 0)
                throw new ArgumentException("wholeDigits + fractionDigits == 0");
            if (wholeDigits + fractionDigits > 27)
                throw new ArgumentException("wholeDigits + fractionDigits > 27");

            this.wholeDigits = wholeDigits;
            this.fractionDigits = fractionDigits;

            // Min/max values are by default the highest range allowed by this numeric box
            this.ValidMinValue = -MaxValue;
            this.ValidMaxValue = MaxValue;

            // Example: fractionDigits 3 gives "#0.0##", so 2 edits as 2.0 and 2.5 as 2.5.
            // fractionDigits 1 gives "#0.0", and 0 gives "#0", whole numbers only.
            string wholeFormat = "#0";
            string decimalsFormat;
            if (fractionDigits > 1)
                decimalsFormat = ".0" + new string('#', fractionDigits - 1);
            else if (fractionDigits > 0)
                decimalsFormat = "." + new string('0', fractionDigits);
            else
                decimalsFormat = "";

            this.editingFormat = wholeFormat + decimalsFormat;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = null;
            try
            {
                view = base.OnCreateView(inflater, container, savedInstanceState);
                // Sets a signed decimal keyboard, and any value set before the view existed is
                // written now in the display format. Errors show as a toast, and the view,
                // possibly null, is still returned.
                Box.InputType = Android.Text.InputTypes.ClassNumber | Android.Text.InputTypes.NumberFlagDecimal | Android.Text.InputTypes.NumberFlagSigned;
                if (this.HasValue)
                    Box.Text = this.Value.Value.ToString(this.DisplayFormatMeasured);
            }
            catch (Exception exception)
            {
                exception.ShowError();
            }
            return view;
        }

        protected override void Box_FocusChange(Object sender, View.FocusChangeEventArgs e)
        {
            try
            {
                // Gaining focus swaps to the editing format and selects everything, so typing
                // replaces the number.
                if (Box.HasFocus)
                {
                    if (this.HasValue)
                    {
                        Box.Text = this.Value.Value.ToString(this.editingFormat);
                        Box.SelectAll();
                    }
                }
                else
                {
                    // Losing focus commits the text: it is parsed and rounded, then rewritten in
                    // the display format, or cleared if it can't be parsed.
                    decimal? newValue = ParseText();
                    if (newValue.HasValue)
                        Box.Text = newValue.Value.ToString(this.DisplayFormatMeasured);
                    else
                        Box.Text = string.Empty;

                    // The field is set directly rather than through Value, so the box text just
                    // written is kept; this path also raises ValueModified. An out-of-range value
                    // is still stored, and the exception from ValidateValue ends up as a toast.
                    if (newValue != this.Value)
                    {
                        _value = newValue;
                        if (ValueChanged != null)
                            ValueChanged(this, new EventArgs());
                        if (ValueModified != null)
                            ValueModified(this, new EventArgs());

                        ValidateValue();
                    }
                }
            }
            catch (Exception exception)
            {
                exception.ShowError();
            }
        }

        public void ShowChoice()
        {
            // Focus goes to the box first, so the text written by Save is committed by
            // Box_FocusChange once focus leaves the box.
            Box.RequestFocus();

            Android.Widget.NumberPicker picker = new NumberPicker(Activity);
            picker.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

            // The picker holds integers only. A negative minimum becomes 0 and a fractional one is
            // rounded up; the maximum is capped at 1,000,000 or rounded down. Example: a range of
            // -5.5 to 99.99 gives 0 to 99.
            if (this.ValidMinValue < 0)
                picker.MinValue = 0;
            else
                picker.MinValue = (int)decimal.Ceiling(this.ValidMinValue);

            if (this.ValidMaxValue > 1000000)
                picker.MaxValue = 1000000;
            else
                picker.MaxValue = (int)decimal.Floor(this.ValidMaxValue);

            // The current text, not Value, seeds the picker. It is clamped into the picker's range
            // and rounded half away from zero, so 7.5 becomes 8.
            decimal? currentValue = ParseText();
            if (!currentValue.HasValue)
                picker.Value = picker.MinValue;
            else if (currentValue < picker.MinValue)
                picker.Value = picker.MinValue;
            else if (currentValue > picker.MaxValue)
                picker.Value = picker.MaxValue;
            else
                picker.Value = (int)Math.Round(currentValue.Value, 0, MidpointRounding.AwayFromZero);

            LinearLayout pickerLayout = new LinearLayout(Activity);
            pickerLayout.SetGravity(GravityFlags.CenterHorizontal);
            pickerLayout.AddView(picker);

            Android.App.AlertDialog dialog = new Android.App.AlertDialog.Builder(Activity).Create();
            dialog.SetCanceledOnTouchOutside(true);
            dialog.SetView(pickerLayout);
            dialog.SetButton(Texts.save, (a, c) =>
            {
                try
                {
                    // Writes the integer with the editing format, for example 7 as 7.0 when
                    // fractionDigits is 3. Value itself changes only when the box loses focus.
                    Box.Text = picker.Value.ToString(editingFormat);
                }
                catch (Exception exception)
                {
                    exception.ShowError();
                }
            });
            dialog.SetButton2(Texts.cancel, (a, c) =>
            {
                try
                {
                    dialog.Dismiss();
                }
                catch (Exception exception)
                {
                    exception.ShowError();
                }
            });
            dialog.Show();
        }

        public override void StoreValue()
        {
            storedValue = this.Value;
            storedEnabled = this.Enabled;
        }

        public override void RestoreValue()
        {
            this.Value = this.storedValue;
            this.Enabled = this.storedEnabled;
        }

        public override void ClearValue()
        {
            this.Value = null;
        }

        /// <summary>
        /// Base checks run first. A present value must then lie between ValidMinValue and
        /// ValidMaxValue, and the message shows the violated bound in the display format. An empty
        /// value passes this range check.
        /// </summary>
        public override void ValidateValue()
        {
            base.ValidateValue();
            if (this.Value.HasValue)
            {
                if (this.Value < this.ValidMinValue)
                    throw new Exception(Tools.Arguments(Resx.Optimum.Library.NumericBox.xNumber_specified_in_field_0_is_less_than_1, Label, ValidMinValue.ToString(DisplayFormatMeasured)));
                if (this.Value > this.ValidMaxValue)
                    throw new Exception(Tools.Arguments(Resx.Optimum.Library.NumericBox.xNumber_specified_in_field_0_is_greater_than_1, Label, ValidMaxValue.ToString(DisplayFormatMeasured)));
            }
        }

        /// <summary>
        /// Each section of DisplayFormat, split on ';', gets the unit in parentheses, with every
        /// unit character escaped by a backslash so that format symbols print literally. Example:
        /// "#0.00" with Measure "kg" becomes #0.00 \(\k\g\), which shows 12.5 as 12.50 (kg).
        /// </summary>
        private void UpdateDisplayFormatMeasured()
        {
            string measure = "";
            if (Tools.HasValue(Measure))
            {
                foreach (string subFormat in DisplayFormat.Split(';'))
                {
                    if (Tools.HasValue(measure))
                        measure += ";";

                    measure += subFormat;
                    measure += " \\(";
                    foreach (char c in Measure.ToCharArray())
                        measure += Tools.Arguments("\\{0}", c);
                    measure += "\\)";
                }
            }
            else
                measure = DisplayFormat;

            displayFormatMeasured = measure;

            if (this.Box != null && this.Value.HasValue && !Box.HasFocus)
                Box.Text = this.Value.Value.ToString(DisplayFormatMeasured);
        }

        private decimal? ParseText()
        {
            // A '.' is turned into the culture's decimal separator, so a dot is read as the
            // decimal point where that separator is a comma. The result is rounded to
            // fractionDigits, so 3.145 with 2 digits gives 3.15. Text that can't be parsed, or
            // empty text, gives null.
            if (decimal.TryParse(Box.Text.Replace('.', Convert.ToChar(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator)), out decimal numeric))
                return Math.Round(numeric, this.fractionDigits, MidpointRounding.AwayFromZero);
            else
                return null;
        }

        public int WholeDigits { get { return this.wholeDigits; } }
        public int FractionDigits { get { return this.fractionDigits; } }

        public decimal? Value
        {
            get { return this._value; }
            set
            {
                if (value.HasValue)
                    value = Math.Round(value.Value, this.fractionDigits, MidpointRounding.AwayFromZero);
                if (value != this._value)
                {
                    if (this.Box != null)
                        if (value.HasValue)
                            Box.Text = value.Value.ToString(DisplayFormatMeasured);
                        else
                            Box.Text = string.Empty;
                    _value = value;
                    if (ValueChanged != null)
                        ValueChanged(this, new EventArgs());
                }

            }
        }

        public override bool HasValue
        {
            get { return this.Value.HasValue; }
        }

        public override string SqlValue
        {
            get { return Tools.ToSql(this.Value); }
        }

        public decimal MinValue
        {
            get
            {
                // Smallest positive step: 0.001 for three fraction digits, or 1 for none. The
                // string uses the culture's separator, so Convert.ToDecimal reads it under the
                // current culture.
                if (this.FractionDigits > 0)
                    return Convert.ToDecimal("0" + System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + new string('0', this.FractionDigits - 1) + "1");
                else
                    return 1;
            }
        }

        public decimal MaxValue
        {
            // Largest magnitude allowed: 999.99 for three whole and two fraction digits, or 0.99
            // with no whole digits. The constructor uses it for the default plus-or-minus range.
            get
            {
                string num1;
                if (this.WholeDigits > 0)
                    num1 = new string('9', this.WholeDigits);
                else
                    num1 = "0";
                string num2;
                if (this.FractionDigits > 0)
                    num2 = System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator + new string('9', this.FractionDigits);
                else
                    num2 = "";
                return Convert.ToDecimal(num1 + num2);
            }
        }

        public decimal ValidMinValue { get; set; }
        public decimal ValidMaxValue { get; set; }

        public string DisplayFormat
        {
            get
            {
                if (Tools.HasValue(displayFormat))
                    return displayFormat;
                else
                    return editingFormat;
            }
            set
            {
                displayFormat = value;
                this.UpdateDisplayFormatMeasured();
            }
        }

        public string DisplayFormatMeasured
        {
            get { return this.displayFormatMeasured; }
        }

        public string Measure
        {
            get { return measure; }
            set
            {
                measure = value;
                UpdateDisplayFormatMeasured();
                if (MeasureChanged != null)
                    MeasureChanged(this, new EventArgs());
            }
        }
    }
}
