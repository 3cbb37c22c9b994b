/*
 * Picks a job type by id, using the JobTypes browse and detail screens. Two search columns are
 * tried on the name; the final one has both an exact match and a like '%…%' pattern. SqlSelect
 * lists only active job types.
 */
using Optimum.Library;
using System.Collections.Generic;

namespace daltanix.Wrk.JobTypeId
{
	class Editor : SqlIdEditor<JobTypes.Browse, JobTypes.Detail>
	{
		public Editor(string label) : base(label, "Id = {0}") { }

		protected override List<IdEditorSearchColumn> CreateSearchColumns()
		{
			return new List<IdEditorSearchColumn>
			{
				new SqlIdEditorSearchColumn<JobTypes.Browse, JobTypes.Detail>(
					idEditor: this,
					sql: "Name = {0}"
				),

				new SqlIdEditorFinalSearchColumn<JobTypes.Browse, JobTypes.Detail>(
					idEditor: this,
					sqlExact: "Name = {0}",
					sqlPattern: "Name like '%' + {0} + '%'"
				)
			};
		}

		public override string SqlSelect(string sqlWhere)
		{
			var sqlText =  @"
					select Id, Name
					from JobTypes
					where Active = 1
						{0}
				";

			var innerWhere = "";

			// Each non-empty filter is appended with a leading "and", so the editor's filter and
			// the caller's filter combine.
			if (Tools.HasValue(SqlWhere)) innerWhere += $" and {SqlWhere}";
			if (Tools.HasValue(sqlWhere)) innerWhere += $" and {sqlWhere}";

			return Tools.Arguments(sqlText,
				innerWhere
			);
		}
	}

	class Reader : IdReader<JobTypes.Detail>
	{
		public Reader(string label) : base(label) { }
	}
}
