/*
 * Lets a form pick an active FlTypes record by Id, using the FlTypes browse and detail activities
 * for lookup. Search tries an exact name match first, then the final column, which allows an exact
 * or substring match. A reader shows the chosen record.
 */
using System.Collections.Generic;
using Optimum.Library;

namespace Optimum.Cnt.FlTypeId {

	class Editor : SqlIdEditor<Cnt.FlTypes.Browse, Cnt.FlTypes.Detail> {
		public Editor(string label) : base(label, "Id = {0}") {
		}
		protected override List<IdEditorSearchColumn> CreateSearchColumns() {
			return new List<IdEditorSearchColumn> {
				new SqlIdEditorSearchColumn<FlTypes.Browse, FlTypes.Detail>(this, "Name = {0}"),
				new SqlIdEditorFinalSearchColumn<FlTypes.Browse, FlTypes.Detail>(this, "Name = {0}", "Name like '%' + {0} + '%'"),
			};
		}
		public override string SqlSelect(string sqlWhere) {
			var whereText = "";
			if (SqlWhere.HasValue()) whereText += " and " + SqlWhere;
			// Each non-empty filter is added with "and". For example, SqlWhere "A" and argument
			// "B" give " and A and B".
			if (sqlWhere.HasValue()) whereText += " and " + sqlWhere;
			return Tools.Arguments(@"
				    select Id, Name 
				    from FlTypes 
				    where Active = 1 
						{0} 
				    order by Name
				", whereText);
		}
	}

	class Reader : IdReader<Cnt.FlTypes.Detail> {
		public Reader(string label) : base(label) {
		}
	}
}
