/*
 * Text box over the dtAddressee data type, passing false where Reader passes true.
 */
using Optimum.Library;

namespace Optimum.Trd.Addressee;

class Editor : DbTextBox
{
	public Editor(string label) : base(label, "dtAddressee", false)
	{
	}
}
