/*
 * Text box over the dtArtBarCode data type, passing false where Reader passes true.
 */
using Optimum.Library;

namespace Optimum.Trd.ArtBarCode;

class Editor : DbTextBox
{
	public Editor(string label) : base(label, "dtArtBarCode", false)
	{
	}
}
