/*
 * Read-only text box for values of the dtStcRcpTpName type.
 */
namespace Optimum.Trd.StcRcpTpName;

class Reader(string label) : Library.DbTextBox(label, "dtStcRcpTpName", true) {
}
