/*
 * Read-only text box for values of the dtStcExpTpFllCode type.
 */
namespace Optimum.Trd.StcExpTpFllCode;

class Reader(string label) : Library.DbTextBox(label, "dtStcExpTpFllCode", true) { }
