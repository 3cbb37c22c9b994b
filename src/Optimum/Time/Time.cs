/*
 * Time field pair that differs only in the flag given to TimeBox: false for Editor, true for
 * Reader.
 */
using Optimum.Library;

using System.ComponentModel;

namespace Optimum.Time
{
    #region Editors
    internal class Editor : Library.TimeBox
    {
        public Editor(string label) : base(label, false) { }
    }

    internal class Reader : Library.TimeBox
    {
        public Reader(string label) : base(label, true) { }
    }
    #endregion
}
