/*
 * Id picker for parts, built on SqlIdEditor with the Parts browse and detail screens. A typed
 * value is searched by exact code, then by exact name, and finally by name containing the text.
 * SqlSelect lists active parts together with the measure name of their article. Measure reads that
 * name from the selected row.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Optimum.Library;
using Optimum.Trd;

namespace Optimum.Grg.PartId {
  internal class Editor: SqlIdEditor<Parts.Browse, Parts.Detail> {
    public Editor(string label): base(label, "Parts.Id = {0}") {}

    protected override List<IdEditorSearchColumn> CreateSearchColumns() {
      return new List<IdEditorSearchColumn> {
        new SqlIdEditorSearchColumn<Parts.Browse, Parts.Detail>(this, "Parts.Code = {0}"),
        new SqlIdEditorFinalSearchColumn<Parts.Browse, Parts.Detail>(this, "Parts.Name = {0}", "Parts.Name like '%' + {0} + '%'")
      };
    }

    public override string SqlSelect(string sqlWhere) {
      string sqlOtherWhere = "";
      // Both filters are added with "and" after the Active condition; empty ones add nothing. With
      // SqlWhere "Parts.Code = 'A'", the query reads "where Parts.Active = 1 and Parts.Code =
      // 'A'".
      if (SqlWhere.HasValue()) sqlOtherWhere += " and " + SqlWhere;
      if (sqlWhere.HasValue()) sqlOtherWhere += " and " + sqlWhere;

      return Tools.Arguments(
				@"
					select Parts.Id, Parts.Code, Parts.Name, Measures.Name MsrName
					from Parts 
						join Articles on Articles.Id = Parts.ArticleId 
						join Measures on Measures.Id = Articles.MeasureId
					where Parts.Active = 1 
						{0} 
					order by Parts.Name
				", sqlOtherWhere);
    }

    public void GoNext() {
      // Focuses the box and raises the Next editor action, moving input to the following field.
      Box.RequestFocus();
      Box.OnEditorAction(ImeAction.Next);
    }

    public string Measure {
      get {
        // Returns null when no part is selected.
        if (HasValue)
          return SelectedRow["MsrName"].ToString();
        else
          return null;
      }
    }
  }

  internal class Reader: IdReader<Parts.Detail> {
    public Reader(string label): base(label) {}
  }
}
