/*
 * Lets the user pick an active employee by id, code or full name, with Employees.Browse and
 * Employees.Detail as the list and detail screens; Reader shows a chosen employee.
 */
using Android.Content;
using Android.OS;

using Optimum.Library;

namespace Optimum.Org.EmployeeId
{
	class Editor : SqlIdEditor<Employees.Browse, Employees.Detail>
	{
		public Editor(string label)
			: base(label, "Employees.Id = {0}")
		{
		}

		protected override System.Collections.Generic.List<IdEditorSearchColumn> CreateSearchColumns()
		{
			// Searched in order: exact code, then exact full name or, failing that, a substring
			// match on full name.
			return new System.Collections.Generic.List<IdEditorSearchColumn>() { new SqlIdEditorSearchColumn<Employees.Browse, Employees.Detail>(this, "Employees.Code = {0}"),
						new SqlIdEditorFinalSearchColumn<Employees.Browse, Employees.Detail>(this, "Employees.FllName = {0}", "Employees.FllName like '%' + {0} + '%'") };
		}

		public override string SqlSelect(string sqlWhere)
		{
			string w = "";
			// Both filters are appended as extra "and" clauses. Example: SqlWhere empty and
			// sqlWhere "Employees.Code = 5" give "where Employees.Active = 1 and Employees.Code =
			// 5".
			if (Tools.HasValue(SqlWhere)) w += " and " + SqlWhere;
			if (Tools.HasValue(sqlWhere)) w += " and " + sqlWhere;

			return Tools.Arguments(
				@"
					select Employees.Id, Employees.FllName Name
					from Employees
					where Employees.Active = 1
						{0}
					order by Employees.Code
				", w);
		}
	}

	class Reader : IdReader<Employees.Detail>
	{
		public Reader(string label)
			: base(label)
		{
		}
	}
}
