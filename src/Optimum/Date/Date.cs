/*
 * Date field pair whose only difference is the flag passed to DateBox: false for Editor, true for
 * Reader.
 */
using Optimum.Library;

using System.ComponentModel;

namespace Optimum.Date
{
    #region Editors
    internal class Editor : Library.DateBox
    {
        public Editor(string label) : base(label, false) { }
    }

    internal class Reader : Library.DateBox
    {
        public Reader(string label) : base(label, true) { }
    }
    #endregion
}
