/*
 * SQLite-mapped definition of a named database type, with digit counts derived for numeric
 * editors.
 */
using SQLite;

namespace Optimum.Library
{
    public class DbType
    {
        #region data

        [PrimaryKey]
        public string Name { get; set; }

        public int MaxLength { get; set; }

        public int Precision { get; set; }

        public int Scale { get; set; }

        #endregion

        #region methods

        /// <summary>
        /// For example, Precision 18 and Scale 4 give 14 whole digits and 4 fraction digits.
        /// </summary>
        public int WholeDigits => Precision - Scale;

        public int FractionDigits => Scale;

        public string SqlScale => Tools.ToSql(Scale);

        #endregion
    }
}
