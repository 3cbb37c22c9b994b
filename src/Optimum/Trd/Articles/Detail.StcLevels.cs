/*
 * Stock level page of the article detail, listing one row per store from StcLevels for the
 * article. Each row holds its location, reorder level and max level, ordered by store full code.
 */
using Android.Views;
using Android.Widget;
using Optimum.Library;
using System.Data;

namespace Optimum.Trd.Articles;

partial class Detail
{
	new protected class StcLevels : DetailPage
	{
		MySqlListFragment list = new();

        public StcLevels() : base(R._StcLevels)
        {
        }

        protected override void CreatePage()
        {
			AddFragment(list);
        }

        /// <summary>
        /// The list fragment runs the query itself; this only builds the SQL with the article id.
        /// </summary>
        protected override void SetData(string sqlId)
        {
			const string SQL = """
			select T2.FllCode StrFllCode, T2.Name StrName, T1.Location, T1.RdrLevel, T1.MaxLevel
			from StcLevels T1
				join Stores T2 on T2.Id = T1.StoreId
			where T1.ArticleId = {0}
			order by T2.FllCode
			""";
			string sql = Tools.Arguments(SQL, sqlId);
            list.SetSql(sql);
        }

        private class MySqlListFragment : SqlListFragment
        {
            /// <summary>
            /// A recycled view is reused and only inflated when none is passed, and every field is
            /// rewritten so no stale text remains.
            /// </summary>
            protected override View GetListItemView(int position, View view, ViewGroup parent)
            {
                view ??= Activity.LayoutInflater.Inflate(Resource.Layout.Trd_Articles_Detail_StcLevel, null);
                DataRowView row = this[position];
                // The store is shown as "code - name", for example "01 - Main".
                view.FindViewById<TextView>(Resource.Id.name).Text = Tools.ToStr(row["StrFllCode"]) + " - " + Tools.ToStr(row["StrName"]);
                view.FindViewById<TextView>(Resource.Id.location_label).Text = R.location;
                view.FindViewById<TextView>(Resource.Id.location).Text = Tools.ToStr(row["Location"]);
                view.FindViewById<TextView>(Resource.Id.rdrLevel_label).Text = R.rdrLevel;
                // Levels are formatted the same way as the quantity editor formats its values.
                view.FindViewById<TextView>(Resource.Id.rdrLevel).Text = Tools.Format<Quantity.Editor>(row["RdrLevel"]);
                view.FindViewById<TextView>(Resource.Id.maxLevel_label).Text = R.maxLevel;
                view.FindViewById<TextView>(Resource.Id.maxLevel).Text = Tools.Format<Quantity.Editor>(row["MaxLevel"]);
				return view;
            }
        }
    }
}
