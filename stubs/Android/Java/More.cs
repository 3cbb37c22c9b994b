// Stand-in for Mono.Android's Java.Lang binding: members beyond the core that the app calls.
namespace Java.Lang
{
    public sealed partial class Integer
    {
        /// <summary>Parses a decimal integer, as Java's Integer.valueOf(String).</summary>
        public static Integer ValueOf(string s) => new Integer(int.Parse(s, System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture));
    }
}
