/*
 * Search column that looks up an editor's rows by typed text, either exactly or by pattern. Each
 * search fills its where clause through Arguments with the SQL form of the text, runs the editor's
 * SqlSelect, and maps every row to an IdValue from Id and Name, plus Color when that column
 * exists.
 */
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Optimum.Library;

class SqlIdEditorFinalSearchColumn<B, D> : IdEditorFinalSearchColumn
	where B : IBrowse
	where D : DetailActivity
{
	private SqlIdEditor<B, D> idEditor;
	private string sqlWhereExact;
	private string sqlWherePartial;

	#region constructor

	public SqlIdEditorFinalSearchColumn(
		SqlIdEditor<B, D> idEditor,
		string sqlExact,
		string sqlPattern
		)
	{
		if (idEditor == null) throw new ArgumentNullException(nameof(idEditor));
		if (!sqlExact.HasValue()) throw new ArgumentNullException(nameof(sqlExact));
		if (!sqlPattern.HasValue()) throw new ArgumentNullException(nameof(sqlPattern));

		this.idEditor = idEditor;
		this.sqlWhereExact = sqlExact;
		this.sqlWherePartial = sqlPattern;
	}

	#endregion constructor

	#region public override - Inherited from IdEditorFinalSearchColumn

	public override List<IdValue> SearchExactMatch(
		string text
		)
	{
		var dt = Tools.GetDataTable(idEditor.SqlSelect(sqlWhereExact.Arguments(Tools.ToSql(text))), Settings.Server);
		// SelectedRow is set only for a single match: three rows give a list of three and a null
		// SelectedRow.
		if (dt.Rows.Count == 1) idEditor.SelectedRow = dt.Rows[0]; else idEditor.SelectedRow = null;

		return
			dt.Columns.OfType<DataColumn>().Any(x => x.ColumnName == "Color")
			? dt.Rows.OfType<DataRow>().AsEnumerable().Select(x => IdValue.Create(x["Id"].ToInt(), x["Name"].ToString(), x["Color"].ToInt(), false)).ToList()
			: dt.Rows.OfType<DataRow>().AsEnumerable().Select(x => IdValue.Create(x["Id"].ToInt(), x["Name"].ToString(), false)).ToList();
	}

	/// <summary>
	/// Uses the clause given as sqlPattern; the results and the SelectedRow rule are the same as
	/// for the exact search.
	/// </summary>
	public override List<IdValue> SearchPartialMatch(
		string text
		)
	{
		var dt = Tools.GetDataTable(idEditor.SqlSelect(sqlWherePartial.Arguments(Tools.ToSql(text))), Settings.Server);
		if (dt.Rows.Count == 1) idEditor.SelectedRow = dt.Rows[0]; else idEditor.SelectedRow = null;

		return
			dt.Columns.OfType<DataColumn>().Any(x => x.ColumnName == "Color")
			? dt.Rows.OfType<DataRow>().AsEnumerable().Select(x => IdValue.Create(x["Id"].ToInt(), x["Name"].ToString(), x["Color"].ToInt(), false)).ToList()
			: dt.Rows.OfType<DataRow>().AsEnumerable().Select(x => IdValue.Create(x["Id"].ToInt(), x["Name"].ToString(), false)).ToList();
	}

	#endregion public override - Inherited from IdEditorFinalSearchColumn
}
