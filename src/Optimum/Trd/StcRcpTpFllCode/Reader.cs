/*
 * Read-only text box for values of the dtStcRcpTpFllCode type.
 */
namespace Optimum.Trd.StcRcpTpFllCode;

class Reader(string label) : Library.DbTextBox(label, "dtStcRcpTpFllCode", true) { }
