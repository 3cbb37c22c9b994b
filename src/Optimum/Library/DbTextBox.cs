/*
 * Text editor whose maximum length is looked up by type name in Settings.DbTypes; it is read-only
 * unless the caller passes false.
 */
using Android.App;
using Android.Runtime;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Optimum.Library
{
    internal abstract class DbTextBox : TextBox
    {
        public DbTextBox(string label, string typeName, bool readOnly = true) : 
            base(label, Settings.DbTypes[typeName].MaxLength, readOnly)
        { }
    }
}
