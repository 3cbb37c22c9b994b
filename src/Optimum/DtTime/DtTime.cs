/*
 * Date-and-time field pair that differs only in the flag given to DateTimeBox: false for Editor,
 * true for Reader.
 */
using Optimum.Library;

using System.ComponentModel;

namespace Optimum.DtTime
{
    #region Editors
    internal class Editor : Library.DateTimeBox
    {
        public Editor(string label) : base(label, false) { }
    }
    internal class Reader : Library.DateTimeBox
    {
        public Reader(string label) : base(label, true) { }
    }
    #endregion
}
