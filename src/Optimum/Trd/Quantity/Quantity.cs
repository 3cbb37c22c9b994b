/*
 * Editable and read-only numeric boxes for the dtQuantity database type.
 */
namespace Optimum.Trd.Quantity;

class Editor(string label) : Library.DbNumericBox(label, "dtQuantity", false) {
}

class Reader(string label) : Library.DbNumericBox(label, "dtQuantity", true) {
}
