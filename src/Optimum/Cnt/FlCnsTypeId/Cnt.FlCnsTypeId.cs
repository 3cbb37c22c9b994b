/*
 * Lets a form pick an active FlCnsTypes record by Id, using the FlCnsTypes browse and detail
 * activities for lookup. Typed text is searched first by exact name, then by the final column,
 * which matches exactly or by substring. A plain reader shows the chosen record.
 */
using System.Collections.Generic;
using Optimum.Library;

namespace Optimum.Cnt.FlCnsTypeId {

	class Editor : SqlIdEditor<Cnt.FlCnsTypes.Browse, Cnt.FlCnsTypes.Detail> {
		public Editor(string label) : base(label, "Id = {0}") {
		}
		protected override List<IdEditorSearchColumn> CreateSearchColumns() {
			return new List<IdEditorSearchColumn> {
				new SqlIdEditorSearchColumn<FlCnsTypes.Browse, FlCnsTypes.Detail>(this, "Name = {0}"),
				new SqlIdEditorFinalSearchColumn<FlCnsTypes.Browse, FlCnsTypes.Detail>(this, "Name = {0}", "Name like '%' + {0} + '%'"),
			};
		}
		public override string SqlSelect(string sqlWhere) {
			var whereText = "";
			if (SqlWhere.HasValue()) whereText += " and " + SqlWhere;
			// Both filters are joined with "and". For example, SqlWhere "A" and argument "B" give
			// " and A and B" after Active = 1.
			if (sqlWhere.HasValue()) whereText += " and " + sqlWhere;
			return Tools.Arguments(@"
				    select Id, Name 
				    from FlCnsTypes 
				    where Active = 1 
						{0} 
				    order by Name
				", whereText);
		}
	}

	class Reader : IdReader<Cnt.FlCnsTypes.Detail> {
		public Reader(string label) : base(label) {
		}
	}
}
