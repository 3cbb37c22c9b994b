/*
 * Numeric field pair bound to the "dtCarRun" type name; Editor passes false and Reader true as the
 * last base argument, and both set Measure.
 */
using Optimum.Library;

using System.ComponentModel;

namespace Optimum.CarRun
{
    #region Editors
    internal class Editor : Library.DbNumericBox
    {
        public Editor(string label) : base(label, "dtCarRun", false) { Measure = R.measure;}
    }

    internal class Reader : Library.DbNumericBox
    {
        public Reader(string label) : base(label, "dtCarRun", true) { Measure = R.measure; }
    }
    #endregion
}
