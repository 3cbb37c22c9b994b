/*
 * Yes/no editor that resets to true, plus a read-only Reader built on the same class.
 */
using Optimum.Library;

using System.ComponentModel;

namespace Optimum.Active
{
    #region Editors
    internal class Editor : Bool.Editor, IDefault
    {
        public Editor(string label, bool readOnly) : base(label, readOnly) { }

        public void SetDefault()
        {
            // The base stores true as option index 0.
            Value = true;
        }
    }
    internal class Reader : Editor
    {
        public Reader(string label) : base(label, true) { }
    }
    #endregion
}
