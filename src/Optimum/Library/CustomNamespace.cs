/*
 * Defines an SQLite table row holding a custom namespace name under an auto-incremented Id.
 */
using SQLite;

namespace Optimum.Library
{
    class CustomNamespace
    {
        public CustomNamespace() { }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
