/*
 * Looks up rows of a sqlite table whose text matches a search, exactly or partially, and returns
 * each hit as an id and name pair. Both searches read the whole table, test each row with the
 * match function given at construction, and keep it only if the id editor's Where also accepts it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Widget;

namespace Optimum.Library
{
    class SqliteIdEditorFinalSearchColumn<B, D, R> : IdEditorFinalSearchColumn
        where B : IBrowse
        where D : DetailActivity
        where R : class, ISqliteRow, new()
    {
        SqliteIdEditor<B, D, R> idEditor;

        Func<R, string, bool> exactMatch;
        Func<R, string, bool> partialMatch;

        /// <summary>
        /// All three arguments are required; a null one throws ArgumentNullException naming it.
        /// </summary>
        public SqliteIdEditorFinalSearchColumn(SqliteIdEditor<B, D, R> idEditor, Func<R, string, bool> exactMatch, Func<R, string, bool> partialMatch)
        {
            if (idEditor == null)
                throw new ArgumentNullException("idEditor");
            if (exactMatch == null)
                throw new ArgumentNullException("exactMatch");
            if (partialMatch == null)
                throw new ArgumentNullException("partialMatch");

            this.idEditor = idEditor;
            this.exactMatch = exactMatch;
            this.partialMatch = partialMatch;
        }

        /// <summary>
        /// Nadji tekst u prvoj koloni
        /// </summary>
        /// <param name="text">Tekst koji se trazi</param>
        /// <returns>Liste IDjeva koje zadovoljavaju uvjet</returns>
        public override List<IdValue> SearchExactMatch(string text)
        {
            // Where is read from the editor on each search, so a later change applies. With Where
            // null, every row that exactMatch accepts is returned.
            return Settings.Sqlite.Table<R>()
                .AsEnumerable()
                .Where(x => exactMatch(x, text) && (idEditor.Where == null || idEditor.Where(x)))
                .Select(x => IdValue.Create(x.Id, x.Name))
                .ToList();
        }

        /// <summary>
        /// Nadji parcijalan tekst u prvoj koloni
        /// </summary>
        /// <param name="text">Tekst koji se trazi</param>
        /// <returns>Liste IDjeva koje zadovoljavaju uvjet</returns>
        public override List<IdValue> SearchPartialMatch(string text)
        {
            // Same filtering as the exact search, with partialMatch doing the text test.
            return Settings.Sqlite.Table<R>()
                .AsEnumerable()
                .Where(x => partialMatch(x, text) && (idEditor.Where == null || idEditor.Where(x)))
                .Select(x => IdValue.Create(x.Id, x.Name))
                .ToList();
        }
    }
}
