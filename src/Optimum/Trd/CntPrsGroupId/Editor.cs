/*
 * Id picker for CntPrsGroups records. It wires the CntPrsGroups Browse and Detail activities into
 * SqlIdEditor, offers exact and like-based Name search columns and builds the lookup query over
 * active groups.
 */
namespace Optimum.Trd.CntPrsGroupId {
	using Library;
	using Optimum;
    using Optimum.Etc;
	using System.Collections.Generic;
	using System.Linq;
	using Trd.CntPrsGroups;

	class Editor : SqlIdEditor<Browse, Detail> {
		public Editor(string label)
			: base(label, "CntPrsGroups.Id = {0}") {
		}
		/// <summary>
		/// The final search column adds a "Name like '%' + value + '%'" pattern to the exact Name
		/// match used by the first column.
		/// </summary>
		protected override List<IdEditorSearchColumn> CreateSearchColumns() {
			return new List<IdEditorSearchColumn>() {
				new SqlIdEditorSearchColumn<Browse, Detail>(this, "Name = {0}"),
				new SqlIdEditorFinalSearchColumn<Browse, Detail>(this, "Name = {0}", "Name like '%' + {0} + '%'")
			};
		}
		public override string SqlSelect(string sqlWhere) {
			// SqlWhere and sqlWhere are each appended with " and " only when they have a value.
			// For example, with only sqlWhere = "X" set, the query reads "where
			// CntPrsGroups.Active = 1 and X".
			string repSearchCondition = "";
			if (Tools.HasValue(SqlWhere))
				repSearchCondition += " and " + SqlWhere;
			if (Tools.HasValue(sqlWhere))
				repSearchCondition += " and " + sqlWhere;
            return Tools.Arguments(@"
					select CntPrsGroups.Id, CntPrsGroups.Name
					from CntPrsGroups
					where CntPrsGroups.Active = 1
						{0}
					order by CntPrsGroups.Name
				",
				repSearchCondition
				);
		}
	}
}
