/*
 * Text box over the dtArtGroupId data type, built with the third base argument true.
 */
using Optimum.Library;

namespace Optimum.Trd.ArtGroupId;

class Reader : DbTextBox
{
    public Reader(string label) : base(label, "dtArtGroupId", true) { }
}
