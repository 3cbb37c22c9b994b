/*
 * Company id editor that searches companies through the Browse list and Detail. Lookups try the
 * code, then the VAT code, then the name, matched exactly or as a contained substring. SqlSelect
 * builds the lookup query from the base filter and the caller's filter. Currency exposes the
 * CurrencyId of the selected row.
 */
using System.Collections.Generic;
using Optimum.Trd.Companies;
using Optimum.Library;

namespace Optimum.Trd.CompanyId
{
	internal class Editor : SqlIdEditor<Browse, Detail>
	{
		public Editor(string label) : base(label, "Companies.Id = {0}")
		{
		}

		protected override List<IdEditorSearchColumn> CreateSearchColumns()
		{
			return new List<IdEditorSearchColumn>()
			{
				new SqlIdEditorSearchColumn<Browse, Detail>(this, "Companies.Code = {0}"),
				new SqlIdEditorSearchColumn<Browse, Detail>(this, "Companies.VatCode = {0}"),
				new SqlIdEditorFinalSearchColumn<Browse, Detail>(this, "Companies.Name = {0}", "Companies.Name like '%' + {0} + '%'"),
			};
		}

		/// <summary>
		/// Each non-empty filter is added with "and", base filter first; empty filters are skipped.
		/// </summary>
		public override string SqlSelect(string sqlWhere)
		{
			string where = "";

			// base where
			if (SqlWhere.HasValue())
				where += " and " + SqlWhere;

			// where
			if (sqlWhere.HasValue())
				where += " and " + sqlWhere;

			return @"
					select Companies.Id, Companies.Name, Companies.Color, Companies.CurrencyId
					from Companies
					where Companies.Active = 1
						{0}
					order by Companies.Name
				".Arguments(where);
		}

		public string Currency
		{
			get
			{
				// Returns null when no company is selected.
				if (HasValue)
					return SelectedRow["CurrencyId"].ToString();
				else
					return null;
			}
		}
	}
}
