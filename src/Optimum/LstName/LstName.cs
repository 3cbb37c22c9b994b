/*
 * Text field pair bound to the "dtLstName" type name, differing only in the last base argument:
 * false for Editor, true for Reader.
 */
using Optimum.Library;

using System.ComponentModel;

namespace Optimum.LstName
{
    #region Editors
    internal class Editor : Library.DbTextBox
    {
        public Editor(string label) : base(label, "dtLstName", false) { }
    }
    internal class Reader : Library.DbTextBox
    {
        public Reader(string label) : base(label, "dtLstName", true) { }
    }
    #endregion
}
