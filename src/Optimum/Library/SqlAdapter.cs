/*
 * Abstract Android list adapter over a DataView of rows loaded through Settings.Server. SetSql
 * stores the query and Refresh reloads it, then reapplies the current filter text, which becomes a
 * DataView RowFilter of like patterns over the string columns and raises NotifyDataSetChanged.
 */
using Android.Views;
using Android.Widget;
using System;
using System.Data;
using System.Linq;

namespace Optimum.Library;

abstract class SqlAdapter : BaseAdapter<DataRowView>
{
	private DataView view;
	private string _filterText;
	/// <summary>
	/// Filled once from the first loaded table's string columns and kept after later SetSql calls.
	/// </summary>
	private string[] searchColumns;

	private string sqlSelect;

	public SqlAdapter(string sqlSelect)
	{
		if (!sqlSelect.HasValue()) throw new ArgumentNullException(nameof(sqlSelect));
		SetSql(sqlSelect);
	}

	#region public override - Inherited from BaseAdapter

	public override long GetItemId(
		int position
	   )
	{
		// The position serves as the id, so ids shift whenever the filter changes.
		return position;
	}

	#endregion public override - Inherited from BaseAdapter

	#region public

	public void SetSql(string sqlSelect)
	{
		if (!sqlSelect.HasValue()) throw new ArgumentNullException(nameof(sqlSelect));
		this.sqlSelect = sqlSelect;
		Refresh();
	}

	public void Refresh()
	{
		view = new DataView(Settings.Server.GetDataTable(sqlSelect));
		// Reassigning runs the setter, so the new view gets the same filter and listeners are
		// notified.
		FilterText = FilterText;
	}

	#endregion public

	#region public properties

	public string FilterText
	{
		get
		{
			return _filterText;
		}
		set
		{
			_filterText = value.ToStr();
			string rowFilter = "";
			if (searchColumns == null)
				searchColumns =
					view.Table.Columns
					.OfType<DataColumn>()
					.Where(x => x.DataType == typeof(string))
					.Select(x => x.ColumnName)
					.ToArray();

			if (_filterText.HasValue())
			{
				// Doubling single quotes keeps the text inside the DataView literal, and wildcards and
				// brackets in brackets match as typed; the column names are inserted without brackets.
				string escapedFilterText = string.Concat(_filterText.Select(c =>
					c == '[' || c == ']' || c == '*' || c == '%' ? "[" + c + "]"
					: c == '\'' ? "''" : c.ToString()));
				// Example: text 50% with columns Name and Code gives Name like '%50[%]%' or Code
				// like '%50[%]%' once the leading " or " is cut off.
				foreach (var searchColumn in searchColumns)
					rowFilter += $@" or {searchColumn} like '%{escapedFilterText}%'";
				rowFilter = rowFilter.Substring(4);
			}

			view.RowFilter = rowFilter;
			NotifyDataSetChanged();
		}
	}

	public override DataRowView this[
		int position
	   ]
	{
		get
		{
			return view[position];
		}
	}

	public override int Count
	{
		get
		{
			return view.Count;
		}
	}

	#endregion public properties
}
