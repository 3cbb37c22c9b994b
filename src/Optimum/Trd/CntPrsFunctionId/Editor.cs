/*
 * Id picker for CntPrsFunctions records. It plugs the CntPrsFunctions Browse and Detail activities
 * into SqlIdEditor, supplies two name-based search columns and builds the lookup query over active
 * rows.
 */
namespace Optimum.Trd.CntPrsFunctionId {
	using Library;
	using Optimum;
    using Optimum.Etc;
	using System.Collections.Generic;
	using System.Linq;
	using Trd.CntPrsFunctions;

	class Editor : SqlIdEditor<Browse, Detail> {
		public Editor(string label)
			: base(label, "CntPrsFunctions.Id = {0}") {
		}
		/// <summary>
		/// The first column matches Name exactly. The final column pairs that exact match with a
		/// contains-style like pattern on Name.
		/// </summary>
		protected override List<IdEditorSearchColumn> CreateSearchColumns() {
			return new List<IdEditorSearchColumn>() {
				new SqlIdEditorSearchColumn<Browse, Detail>(this, "Name = {0}"),
				new SqlIdEditorFinalSearchColumn<Browse, Detail>(this, "Name = {0}", "Name like '%' + {0} + '%'")
			};
		}
		public override string SqlSelect(string sqlWhere) {
			// Each of the editor's SqlWhere and the caller's sqlWhere is appended with a leading "
			// and " when it has a value, so none, one or both can narrow the Active = 1 filter.
			// For example, with both set the query ends up as "where CntPrsFunctions.Active = 1
			// and A and B".
			string repSearchCondition = "";
			if (Tools.HasValue(SqlWhere))
				repSearchCondition += " and " + SqlWhere;
			if (Tools.HasValue(sqlWhere))
				repSearchCondition += " and " + sqlWhere;
            return Tools.Arguments(@"
					select CntPrsFunctions.Id, CntPrsFunctions.Name
					from CntPrsFunctions
					where CntPrsFunctions.Active = 1
						{0}
					order by CntPrsFunctions.Name
				",
				repSearchCondition
				);
		}
	}
}
