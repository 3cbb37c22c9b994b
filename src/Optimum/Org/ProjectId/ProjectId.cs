/*
 * Lets the user pick an active project by id, full code or name, with Projects.Browse and
 * Projects.Detail as list and detail screens; Reader shows a chosen project.
 */
using System.Collections.Generic;

using Optimum.Library;

namespace Optimum.Org.ProjectId
{
	class Editor : SqlIdEditor<Projects.Browse, Projects.Detail>
	{
		public Editor(string label)
			: base(label, "Id = {0}")
		{
		}

		protected override List<IdEditorSearchColumn> CreateSearchColumns()
		{
			// Searched in order: exact full code, then exact name or a substring match on name.
			return new List<IdEditorSearchColumn>() { new SqlIdEditorSearchColumn<Projects.Browse, Projects.Detail>(this, "FllCode = {0}"),
						new SqlIdEditorFinalSearchColumn<Projects.Browse, Projects.Detail>(this, "Name = {0}", "Name like '%' + {0} + '%'") };
		}

		public override string SqlSelect(string sqlWhere)
		{
			// Both filters are appended as "and" clauses after "Active = 1"; no order is imposed
			// on the result.
			string w = "";
			if (Tools.HasValue(SqlWhere)) w += " and " + SqlWhere;
			if (Tools.HasValue(sqlWhere)) w += " and " + sqlWhere;

			return Tools.Arguments(
				@"
					select Id, Name
					from Projects
					where Active = 1
						{0}
				", w);
		}
	}

	class Reader : IdReader<Projects.Detail>
	{
		public Reader(string label)
			: base(label)
		{
		}
	}
}
