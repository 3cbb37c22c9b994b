using System;
using System.Collections.Generic;
using System.Linq;

namespace Optimum.Library
{
    /// <summary>
    /// Search column for an id editor with 1 sqlite table
    /// </summary>
    /// <typeparam name="B">Table from</typeparam>
    /// <typeparam name="D">Table from detail activity</typeparam>
    /// <typeparam name="R">Table from sqlite</typeparam>
    class SqliteIdEditorSearchColumn<B, D, R> : IdEditorSearchColumn
        where B : IBrowse
        where D : DetailActivity
        where R : class, ISqliteRow, new()
    {
        SqliteIdEditor<B, D, R> idEditor;

        Func<R, string, bool> exactMatch;

        public SqliteIdEditorSearchColumn(SqliteIdEditor<B, D, R> idEditor, Func<R, string, bool> exactMatch)
        {
            if (idEditor == null)
                throw new ArgumentNullException("idEditor");
            if (exactMatch == null)
                throw new ArgumentNullException("exactMatch");

            this.idEditor = idEditor;
            this.exactMatch = exactMatch;
        }

        /// <summary>
        /// Nadi tekst u prvoj koloni
        /// </summary>
        /// <param name="text">Tekst</param>
        /// <returns>Lista idjeva</returns>
        public override List<IdValue> SearchExactMatch(string text)
        {
            // The whole table is read into memory and filtered by exactMatch and by the editor's
            // Where, which is read again on each call.
            return Settings.Sqlite.Table<R>()
                .AsEnumerable()
                .Where(x => exactMatch(x, text) && (idEditor.Where == null || idEditor.Where(x)))
                .Select(x => IdValue.Create(x.Id, x.Name))
                .ToList();
        }
    }
}
