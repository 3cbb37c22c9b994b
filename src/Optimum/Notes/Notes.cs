/*
 * Multiline text pair bound to "dtNotes". Every constructor sets Multiline, and the Editor also
 * has an overload that takes the readOnly flag directly.
 */
using Optimum.Library;

using System.ComponentModel;

namespace Optimum.Notes
{
    #region Editors
    internal class Editor : Library.DbTextBox
    {
        public Editor(string label) : base(label, "dtNotes", false) { Multiline = true; }

        public Editor(string label, bool readOnly) : base(label, "dtNotes", readOnly) { Multiline = true; }
    }
    internal class Reader : Library.DbTextBox
    {
        public Reader(string label) : base(label, "dtNotes", true) { Multiline = true; }
    }
    #endregion
}
