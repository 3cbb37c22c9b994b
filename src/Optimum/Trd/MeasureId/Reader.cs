/*
 * Read-only text box for values of the dtMeasureId database type.
 */
namespace Optimum.Trd.MeasureId;

class Reader(string label) : Library.DbTextBox(label, "dtMeasureId", true) {
}
