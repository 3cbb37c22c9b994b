/*
 * Search column offering only exact lookup: it fills its one where clause through Arguments with
 * the SQL form of the text, runs the editor's SqlSelect and turns the rows into IdValues from Id
 * and Name, plus Color when that column exists.
 */
using Android.Widget;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Optimum.Library;

class SqlIdEditorSearchColumn<B, D> : IdEditorSearchColumn
	where B : IBrowse
	where D : DetailActivity
{
	private SqlIdEditor<B, D> idEditor;
	private string sqlWhereExact;

	#region constructor

	public SqlIdEditorSearchColumn(
		SqlIdEditor<B, D> idEditor,
		string sql
		)
	{
		if (idEditor == null) throw new ArgumentNullException(nameof(idEditor));
		if (!sql.HasValue()) throw new ArgumentNullException(nameof(sql));

		this.idEditor = idEditor;
		this.sqlWhereExact = sql;
	}

	#endregion constructor

	#region public override - Inherited from IdEditorSearchColumn

	public override List<IdValue> SearchExactMatch(
		string text
		)
	{
		var dt = Tools.GetDataTable(idEditor.SqlSelect(sqlWhereExact.Arguments(Tools.ToSql(text))), Settings.Server);
		// The editor's SelectedRow is set only when exactly one row matches, and cleared
		// otherwise.
		if (dt.Rows.Count == 1) idEditor.SelectedRow = dt.Rows[0]; else idEditor.SelectedRow = null;

		return
			dt.Columns.OfType<DataColumn>().Any(x => x.ColumnName == "Color")
			? dt.Rows.OfType<DataRow>().AsEnumerable().Select(x => IdValue.Create(x["Id"].ToInt(), x["Name"].ToString(), x["Color"].ToInt(), false)).ToList()
			: dt.Rows.OfType<DataRow>().AsEnumerable().Select(x => IdValue.Create(x["Id"].ToInt(), x["Name"].ToString(), false)).ToList();
	}

	#endregion public override - Inherited from IdEditorSearchColumn
}
