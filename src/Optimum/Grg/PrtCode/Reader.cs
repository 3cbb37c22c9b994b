/*
 * Text box for part codes, built on DbTextBox with "dtPrtCode" and true.
 */
using Optimum.Library;
using Optimum.Trd;

namespace Optimum.Grg.PrtCode {
  internal class Reader : DbTextBox {
    public Reader(string label): base(label, "dtPrtCode", true) {}
  }
}
