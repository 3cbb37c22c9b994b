/*
 * Option editor for part status, with three choices taken from R.
 */
using Optimum.Library;
using Optimum.Trd;

namespace Optimum.Grg.PrtStatus {
  internal class Editor : OptionEditor {
    public Editor(string label, bool readOnly): base(label, readOnly, Options) {}

    public new static string[] Options = new [] {R.option0, R.option1, R.option2};
  }
}
