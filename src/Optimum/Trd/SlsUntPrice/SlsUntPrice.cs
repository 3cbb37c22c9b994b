/*
 * Editable and read-only numeric boxes for the dtSlsUntPrice database type.
 */
namespace Optimum.Trd.SlsUntPrice;

class Editor(string label) : Library.DbNumericBox(label, "dtSlsUntPrice", false) { }

class Reader(string label) : Library.DbNumericBox(label, "dtSlsUntPrice", true) { }
