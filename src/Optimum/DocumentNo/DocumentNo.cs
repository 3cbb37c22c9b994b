/*
 * Text field pair bound to the "dtDocumentNo" type name; Editor passes false and Reader true as
 * the final base argument.
 */
using Optimum.Library;

using System.ComponentModel;

namespace Optimum.DocumentNo
{
    #region Editors
    internal class Editor : Library.DbTextBox
    {
        public Editor(string label) : base(label, "dtDocumentNo", false) { }
    }
    internal class Reader : Library.DbTextBox
    {
        public Reader(string label) : base(label, "dtDocumentNo", true) { }
    }
    #endregion
}
