/*
 * Numeric field pair bound to the "dtCount" type name; Editor passes false and Reader true as the
 * final base argument.
 */
using Optimum.Library;

using System.ComponentModel;

namespace Optimum.Count
{
    #region Editors
    internal class Editor : Library.DbNumericBox
    {
        public Editor(string label) : base(label, "dtCount", false) { }
    }

    internal class Reader : Library.DbNumericBox
    {
        public Reader(string label) : base(label, "dtCount", true) { }
    }
    #endregion
}
