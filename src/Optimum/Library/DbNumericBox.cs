/*
 * Numeric editor whose whole and fraction digit limits come from a named entry in
 * Settings.DbTypes. Its grouped display format is derived from the fraction digits.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace Optimum.Library
{
    internal abstract class DbNumericBox : NumericBox
    {
        public DbNumericBox(string label, string typeName, bool readOnly) : 
            base(label, Settings.DbTypes[typeName].WholeDigits, Settings.DbTypes[typeName].FractionDigits, readOnly)
        {
            DisplayFormat = GetDisplayFormat(FractionDigits);
        }

        /// <summary>
        /// Builds a .NET custom numeric format with group separators, at least one whole digit, up
        /// to two fixed decimals and optional extra decimals. For example, 0 gives "#,##0", 1 gives
        /// "#,##0.0", and 4 gives "#,##0.00##", so 1234.5 shows as 1,234.50.
        /// </summary>
        public static string GetDisplayFormat(int fractionDigits)
        {
            string wholePart = "#,##0";
            string fractionPart;

            if (fractionDigits > 2)
                fractionPart = ".00" + new string('#', fractionDigits - 2);
            else if (fractionDigits > 0)
                fractionPart = "." + new string('0', fractionDigits);
            else
                fractionPart = "";

            return wholePart + fractionPart;
        }
    }
}
