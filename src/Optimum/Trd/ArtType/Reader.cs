/*
 * Text box reader for the dtArtType field, shown with multiline text.
 */
using Android.Content;
using Optimum.Library;

namespace Optimum.Trd.ArtType
{
    class Reader : DbTextBox
    {
        public Reader(string label) : base(label, "dtArtType", true)
        {
            Multiline = true;
        }
    }
}
