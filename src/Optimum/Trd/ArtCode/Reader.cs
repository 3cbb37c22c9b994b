/*
 * Text box over the dtArtCode data type, built with the third base argument true.
 */
using Optimum.Library;

namespace Optimum.Trd.ArtCode;

class Reader : DbTextBox
{
    public Reader(string label) : base(label, "dtArtCode", true) { }
}
