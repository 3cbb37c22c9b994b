/*
 * Text box for part names, built on DbTextBox with "dtPrtName" and true.
 */
using Optimum.Library;
using Optimum.Trd;

namespace Optimum.Grg.PrtName {
  internal class Reader : DbTextBox {
    public Reader(string label): base(label, "dtPrtName", true) {}
  }
}
