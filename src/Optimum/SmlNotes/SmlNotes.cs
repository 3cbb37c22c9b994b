/*
 * Text field pair bound to the "dtSmlNotes" type name, differing only in the last base argument:
 * false for Editor, true for Reader.
 */
using Optimum.Library;

using System.ComponentModel;

namespace Optimum.SmlNotes
{
    #region Editors
    internal class Editor : Library.DbTextBox
    {
        public Editor(string label) : base(label, "dtSmlNotes", false) { }
    }

    internal class Reader : Library.DbTextBox
    {
        public Reader(string label) : base(label, "dtSmlNotes", true) { }
    }
    #endregion
}
