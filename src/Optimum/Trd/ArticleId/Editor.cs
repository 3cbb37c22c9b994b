/*
 * Selects an active article by id through SQL lookups, offering search columns for code, any of
 * its bar codes, and full name. Once a row is chosen, it exposes that row's code, product flag and
 * measure name.
 */
using Android.Views;
using Android.Views.InputMethods;
using Optimum.Library;
using System.Collections.Generic;

namespace Optimum.Trd.ArticleId;

class Editor : SqlIdEditor<Articles.Browse, Articles.Detail>
{
	public Editor(string label) : base(label, "Articles.Id = {0}") { }

	/// <summary>
	/// The name column takes both an exact test and a substring test, so a part of the full name
	/// can also match.
	/// </summary>
	protected override List<IdEditorSearchColumn> CreateSearchColumns() => 
	[
		new SqlIdEditorSearchColumn<Articles.Browse, Articles.Detail>(this, "Articles.Code = {0}"),
		new SqlIdEditorSearchColumn<Articles.Browse, Articles.Detail>(this, "exists (select * from ArtBarCodes where ArticleId = Articles.Id and BarCode = {0})"),
		new SqlIdEditorFinalSearchColumn<Articles.Browse, Articles.Detail>(this, "Articles.FllName = {0}", "Articles.FllName like '%' + {0} + '%'")
	];

	/// <summary>
	/// Both filters are joined with "and" after the fixed Active test, so with SqlWhere "X" and
	/// argument "Y" the query reads "where Articles.Active = 1 and X and Y"; with neither, only
	/// active articles are listed.
	/// </summary>
	public override string SqlSelect(string sqlWhere)
	{
		const string SQL = """
			select Articles.Id, Articles.FllName Name, Articles.Code, Articles.Product, Measures.Name MsrName
			from Articles
				join Measures on Measures.Id = Articles.MeasureId
			where Articles.Active = 1
				{0}
			order by Articles.FllName
		""";

		string str = "";

		if(SqlWhere.HasValue())
			str += " and " + SqlWhere;

		if(sqlWhere.HasValue())
			str += " and " + sqlWhere;

		return Tools.Arguments(SQL, str);
	}

	/// <summary>
	/// Focuses the box and fires the Next editor action, so focus leaves the field just as if the
	/// user pressed Next.
	/// </summary>
	public void GoNext()
	{
		Box.RequestFocus();
		Box.OnEditorAction(ImeAction.Next);
	}

	/// <summary>
	/// These accessors return null while no article is selected, and otherwise read columns of the
	/// selected row from SqlSelect.
	/// </summary>
	public string Code => HasValue ? Tools.ToStr(SelectedRow["Code"]) : null;

	public bool? Product => HasValue ? Tools.ToBool(SelectedRow["Product"]) : null;

	public string Measure => HasValue ? SelectedRow["MsrName"].ToString() : null;
}
