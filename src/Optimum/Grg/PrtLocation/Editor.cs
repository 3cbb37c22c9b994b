/*
 * Option editor for part location, with nine choices from LocationResources.
 */
using Optimum.Library;
using Optimum.Trd;

namespace Optimum.Grg.PrtLocation {
  internal class Editor : OptionEditor {
    public Editor(string label, bool readOnly): base(label, readOnly, Options) {}

    /// <summary>
    /// Static, so it can be passed to the base constructor; new hides the inherited Options.
    /// </summary>
    public new static string[] Options = new [] {LocationResources.option0, LocationResources.option1, LocationResources.option2, LocationResources.option3, LocationResources.option4,
      LocationResources.option5, LocationResources.option6, LocationResources.option7, LocationResources.option8};
  }
}
