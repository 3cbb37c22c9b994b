/*
 * SQLite-mapped row keyed by ObjectId that stores attachment limits as text and exposes each limit
 * as an optional integer.
 */
using SQLite;
using Optimum.Wrk;

namespace Optimum.Library
{
    internal class DbObject
    {
        #region data

        [SQLite.PrimaryKey]
        public string ObjectId { get; set; }

        public string MaxAttachmentSize { get; set; }

        /// <summary>
        /// Returns null for null, empty or non-integer text, for example "2048" gives 2048 and "2
        /// MB" gives null.
        /// </summary>
        public int? GetMaxAttachmentSize()
        {
            int value;

            if (int.TryParse(MaxAttachmentSize, out value))
                return value;
            else
                return null;
        }

        public string MaxAttachmentDimension { get; set; }

        /// <summary>
        /// Same parsing rule as GetMaxAttachmentSize, applied to MaxAttachmentDimension.
        /// </summary>
        public int? GetMaxAttachmentDimension()
        {
            int value;

            if (int.TryParse(MaxAttachmentDimension, out value))
                return value;
            else
                return null;
        }

        #endregion

        #region construction

        public DbObject() : base() { } // potřebné pro SQLite

        #endregion
    }
}
