/*
 * Read-only id reader built on Library.IdReaderNoDetails, taking only a label.
 */
#pragma warning disable IDE0022

namespace Optimum.Trd.SplGroupId;

class Reader(string label) : Library.IdReaderNoDetails(label) {
}
