/*
 * Text box reader for an article name, bound to the dtArtName field.
 */
using Optimum.Library;

namespace Optimum.Trd.ArtName
{
    class Reader : DbTextBox
    {
        public Reader(string label) : base(label, "dtArtName", true)
        {
        }
    }
}
