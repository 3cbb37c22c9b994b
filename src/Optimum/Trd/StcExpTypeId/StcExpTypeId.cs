/*
 * Id editor and reader for StcExpTypes rows. Its search columns match FllCode exactly and Name
 * exactly or as a substring, and its lookup lists only active rows.
 */
using Android.Views;
using System.Collections.Generic;

#pragma warning disable IDE0022

namespace Optimum.Trd.StcExpTypeId;

using StcExpTypes;

class Editor(string label) :
	Library.SqlIdEditor<Browse, Detail>(label, "Id = {0}") {
	protected override List<Library.IdEditorSearchColumn> CreateSearchColumns() =>
		[
			new Library.SqlIdEditorSearchColumn<Browse, Detail>(this, "FllCode = {0}"),
			new Library.SqlIdEditorFinalSearchColumn<Browse, Detail>(this, "Name = {0}", "Name like '%' + {0} + '%'")
		];

	/// <summary>
	/// Both filters are appended with "and" after Active = 1. For example, SqlWhere X and argument
	/// Id = 3 give where Active = 1 and X and Id = 3. With neither set, every active row is
	/// returned.
	/// </summary>
	public override string SqlSelect(string sqlWhere) {
		string where = "";
		if (Library.Tools.HasValue(SqlWhere))
			where += " and " + SqlWhere;
		if (Library.Tools.HasValue(sqlWhere))
			where += " and " + sqlWhere;
		return Library.Tools.Arguments(@"
					select Id, Name
					from StcExpTypes
					where Active = 1
						{0}
				", where);
	}
}

class Reader(string label) : Library.IdReader<Detail>(label) {
}
