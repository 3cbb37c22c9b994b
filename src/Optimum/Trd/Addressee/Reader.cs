/*
 * Text box over the dtAddressee data type, built with the third base argument true.
 */
using Optimum.Library;

namespace Optimum.Trd.Addressee;

class Reader : DbTextBox
{
    public Reader(string label) : base(label, "dtAddressee", true) { }
}
