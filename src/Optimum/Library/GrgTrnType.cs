/*
 * Table row for the SQLite library holding an integer key and a name.
 */
using SQLite;

namespace Optimum.Library {
	class GrgTrnType {
		[PrimaryKey]
		public int Id { get; set; }
		public string Name { get; set; }
	}
}
