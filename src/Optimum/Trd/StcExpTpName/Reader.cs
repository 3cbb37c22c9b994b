/*
 * Read-only text box for values of the dtStcExpTpName type.
 */
namespace Optimum.Trd.StcExpTpName;

class Reader(string label) : Library.DbTextBox(label, "dtStcExpTpName", true) {
}
