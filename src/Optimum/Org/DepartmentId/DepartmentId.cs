/*
 * Department picker and reader. The editor looks up departments through the Departments browse and
 * detail activities, matching typed text by full code first and then by name, and it lists only
 * active rows.
 */
using System.Collections.Generic;
using Optimum.Library;

namespace Optimum.Org.DepartmentId
{
	/// <summary>
	/// Editor control for department.
	/// </summary>
	internal class Editor : SqlIdEditor<Departments.Browse, Departments.Detail>
	{
		/// <summary>
		/// The interpolated string produces the text "Id = {0}", a placeholder that is filled later
		/// with the key.
		/// </summary>
		public Editor(string label) : base(label, $"Id = {{{0}}}") { }

		/// <summary>
		/// Departments can be searched by full code and by name.
		/// </summary>
		protected override List<IdEditorSearchColumn> CreateSearchColumns()
		{
			// Columns are tried in list order: the exact full code first, then the name, which
			// falls back to a substring match.
			return new List<IdEditorSearchColumn>
			{
				new SqlIdEditorSearchColumn<Departments.Browse, Departments.Detail>(this, $"FllCode = {{{0}}}"),
				new SqlIdEditorFinalSearchColumn<Departments.Browse, Departments.Detail>(this, $"Name = {{{0}}}", $"Name like '%' + {{{0}}} + '%'")
			};
		}

		/// <summary>
		/// Each non-empty filter is prefixed with " and ". Example: SqlWhere "X = 1" and sqlWhere
		/// "Id = 5" give "where Active = 1 and X = 1 and Id = 5".
		/// </summary>
		public override string SqlSelect(string sqlWhere)
		{
			string _sqlWhere = "";
			if (Tools.HasValue(SqlWhere))
				_sqlWhere = $" and {SqlWhere}";

			if (Tools.HasValue(sqlWhere))
				_sqlWhere += $" and {sqlWhere}";

			return Tools.Arguments(@"
					select Id, Name
					from Departments
					where Active = 1
						{0}
				",
				_sqlWhere
			);
		}
	}

	/// <summary>
	/// Non-editable Id reader for department.
	/// </summary>
	internal class Reader : IdReader<Departments.Detail>
	{
		public Reader(string label) : base(label) { }
	}
}
