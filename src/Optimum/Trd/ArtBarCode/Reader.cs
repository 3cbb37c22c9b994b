/*
 * Text box over the dtArtBarCode data type, built with the third base argument true.
 */
using Optimum.Library;

namespace Optimum.Trd.ArtBarCode;

class Reader : DbTextBox
{
    public Reader(string label) : base(label, "dtArtBarCode", true) { }
}
