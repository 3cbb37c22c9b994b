/*
 * Abstract id editor that turns an id into a display value by running a subclass's query. ParseId
 * fills sqlWhereId through Arguments with the SQL form of the id, keeps the first matching row in
 * SelectedRow and builds an IdValue from its Id and Name, plus Color when that column exists.
 */
using AndroidX.Fragment.App;
using System;
using System.Data;
using System.Linq;

namespace Optimum.Library;

abstract class SqlIdEditor<B, D> : IdEditor<B, D>
	where B : IBrowse
	where D : DetailActivity
{
	private string _sqlWhere;
	private string sqlWhereId;

	#region public methods

	public abstract string SqlSelect(
		string sqlWhere
		);

	#endregion public methods

	#region protected override - Inherited from IdEditor

	protected sealed override IdValue ParseId(
		int? id
		)
	{
		if (id != null)
		{
			var dt = Tools.GetDataTable(SqlSelect(sqlWhereId.Arguments(Tools.ToSql(id))), Settings.Server);
			// No match clears SelectedRow and yields null, the same as a null id.
			if (dt.Rows.Count == 0)
			{
				SelectedRow = null;
				return null;
			}
			else
			{
				SelectedRow = dt.Rows[0];

				return
					dt.Columns.OfType<DataColumn>().Any(x => x.ColumnName == "Color")
					? IdValue.Create(SelectedRow["Id"].ToInt(), SelectedRow["Name"].ToString(), SelectedRow["Color"].ToInt(), false)
					: IdValue.Create(SelectedRow["Id"].ToInt(), SelectedRow["Name"].ToString(), false);
			}
		}
		else
		{
			SelectedRow = null;
			return null;
		}
	}

	#endregion protected override - Inherited from IdEditor

	#region constructor

	public SqlIdEditor(
		string label,
		string sqlWhereId
	   ) : base(label)
	{
		if (!sqlWhereId.HasValue()) throw new ArgumentNullException(nameof(sqlWhereId));
		this.sqlWhereId = sqlWhereId;
	}

	#endregion constructor

	#region public properties

	public string SqlWhere
	{
		get
		{
			return _sqlWhere;
		}
		set
		{
			_sqlWhere = value;
			// Reassigns Value so the base setter runs again once the filter has changed.
			Value = Value;
		}
	}

	public DataRow SelectedRow { get; set; }

	#endregion public properties
}
