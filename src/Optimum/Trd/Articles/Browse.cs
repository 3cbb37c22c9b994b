/*
 * Activity that lists active articles with their codes, group and stock quantity, all taken from
 * one SQL query. SqlSelect adds the id-editor condition and an optional in-stock filter to that
 * query's where clause. GetListItemView copies each result row into the list item layout. The
 * extra action turns the in-stock filter on or off and reloads the list.
 */
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Optimum.Library;
using Optimum.Trd.Quantity;
using Android.App;

namespace Optimum.Trd.Articles
{
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden)]
    class Browse : SqlBrowseActivity, IDetail
    {
        /// <summary>
        /// Kept so the toggle can change its own icon and text after each tap.
        /// </summary>
        XAction switchArticleFilter;
        /// <summary>
        /// Null means no stock filter. Otherwise it holds a condition on the Q3 alias, so it only
        /// works inside the query built by SqlSelect.
        /// </summary>
        string sqlWhere;

        protected override View GetListItemView(int position, View view, ViewGroup parent)
        {
            // A recycled view is reused; only a null view is inflated.
            if (view == null) view = LayoutInflater.Inflate(Resource.Layout.ArticlesBrowseListItem, null);

            var r = this[position];
            view.FindViewById<TextView>(Resource.Id.txtFllName).Text = r["FllName"].ToString();
            view.FindViewById<TextView>(Resource.Id.txtCodes).Text = r["Codes"].ToStr();
            view.FindViewById<TextView>(Resource.Id.txtArtGrpFllCode).Text = r["ArtGrpFllCode"].ToString();
            view.FindViewById<TextView>(Resource.Id.txtStcQuantity).Text = Tools.Format<Editor>(r["StcQuantity"], r["MsrName"]);

            return view;
        }

        protected override System.Collections.Generic.List<XAction> CreateActions()
        {
            var result = base.CreateActions();
            result.Add(switchArticleFilter = new XAction(R.articlesInStock, Resource.Drawable.ImgYellowSmallOpen, SwitchArticleFilter));
            return result;
        }

        protected override string SqlSelect()
        {
            string where = "";
            // Each non-empty condition gets an " and " prefix and lands at {0}, right after
            // Articles.Active = 1.
            if (SqlIdEditorWhere.HasValue()) where += " and " + SqlIdEditorWhere;
            if (sqlWhere.HasValue()) where += " and " + sqlWhere;

            // Codes joins the code, the lowest org code and the main bar code with ' - ', and a
            // missing part becomes empty (A1 -  - 123). Stock is summed over the substores of the
            // default store and is shown only for products.
            return Tools.Arguments(@"
with Q1 (ArticleId, OrgCode) as
(
	select ArticleId, min(OrgCode)
	from ArtOrgCodes
	group by ArticleId
),
Q2 (ArticleId, BarCode) as
(
	select ArticleId, BarCode
	from ArtBarCodes
	where Main = 1
),
Q3 (ArticleId, Quantity) as
(
	select T1.ArticleId, sum(T1.Quantity)
	from Stock T1 
		join SubStores((select DflStoreId from TrdSettings)) T2 on T2.Id = T1.StoreId
	group by T1.ArticleId
)
select Articles.Id Id, isnull(Articles.Code, '') + ' - ' + isnull(Q1.OrgCode, '') + ' - ' + isnull(Q2.BarCode, '') Codes, Articles.FllName FllName, Measures.Name MsrName, ArtGroups.FllCode ArtGrpFllCode,
	case
		when Articles.Product = 1 then isnull(Q3.Quantity, 0)
		else null
	end StcQuantity
from Articles
	join Measures on Measures.Id = Articles.MeasureId
	join ArtGroups on ArtGroups.Id = Articles.ArtGroupId
	left join Q1 on Q1.ArticleId = Articles.Id
	left join Q2 on Q2.ArticleId = Articles.Id
	left join Q3 on Q3.ArticleId = Articles.Id
where Articles.Active = 1 
	{0}
order by Articles.Code, Articles.FllName
				", where);
        }

        /// <summary>
        /// Switches between no filter and the in-stock filter, and the action text then names the
        /// other choice. Q3 is left-joined, so an article with no stock rows has a null quantity
        /// and fails the &gt; 0 test.
        /// </summary>
        private void SwitchArticleFilter()
        {
            if (sqlWhere != null)
            {
                sqlWhere = null;
                switchArticleFilter.IconId = Resource.Drawable.ImgRedSmallClose;
                switchArticleFilter.Text = R.articlesInStock;
            }
            else
            {
                sqlWhere = "Q3.Quantity > 0";
                switchArticleFilter.IconId = Resource.Drawable.ImgYellowSmallOpen;
                switchArticleFilter.Text = R.allArticles;
            }
            // Rebuilds the menu so the new icon and text appear, then reloads the list.
            InvalidateOptionsMenu();
            Refresh();
        }
    }
}
