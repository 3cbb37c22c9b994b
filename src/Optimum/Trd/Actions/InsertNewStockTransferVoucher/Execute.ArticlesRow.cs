/*
 * Defines the locally stored voucher line as a SQLite row keyed by article Id, with code, name,
 * quantity and package quantity. It also has a case-insensitive text filter on code and name.
 */
using Optimum.Library;

using L = Optimum.Library;
using T = System.Data;
using G = System.Collections.Generic;
using SQLite;

namespace Optimum.Trd.Actions.InsertNewStockTransferVoucher
{
	partial class Execute
    {
        #region Trd_Actions_InsertNewStockTransferVoucher_Execute_Articles_Row

        public class Trd_Actions_InsertNewStockTransferVoucher_Execute_Articles_Row : ISqliteRow
        {
            /// <summary>
            /// Being the primary key means one row per article. InsertArticle relies on this and
            /// adds to an existing row instead of inserting a second one.
            /// </summary>
            [PrimaryKey]
            public int Id { get; set; }
            public string Code { get; set; }
            public string Name { get; set; }
            public decimal Quantity { get; set; }
            public decimal PckQuantity { get; set; }

            /// <summary>
            /// A null or empty filter matches every row. Otherwise a case-insensitive substring of
            /// Code or Name matches, with null fields treated as empty; for example "ab" matches
            /// Code "XAB1".
            /// </summary>
            public bool MatchFilter(string filterText)
            {
                if (string.IsNullOrEmpty(filterText))
                    return true;
                return (Code ?? string.Empty).Contains(filterText, System.StringComparison.OrdinalIgnoreCase)
                    || (Name ?? string.Empty).Contains(filterText, System.StringComparison.OrdinalIgnoreCase);
            }
        }

        #endregion
    }
}
