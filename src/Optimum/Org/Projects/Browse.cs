/*
 * Lists active projects, sorted by code, as a pick list. Each row shows the project's code and
 * name. When SqlIdEditorWhere has a value, the query adds it as a further condition.
 */
using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.Widget;
using Optimum.Library;

namespace Optimum.Org.Projects
{
    /// <summary>
    /// Referencinio įrašo pasirinkimas.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.Keyboard | ConfigChanges.ScreenSize)]
    class Browse: SqlBrowseActivity, IDetail
    {
        protected override View GetListItemView(int position, View view, ViewGroup parent)
        {
            // Reuses the row view it is given and inflates the layout only when that view is null.
            if (view == null) view = LayoutInflater.Inflate(Resource.Layout.p_org_Projects_Browse_Activity, null);
            System.Data.DataRowView r = this[position];
            view.FindViewById<TextView>(Resource.Id.fllCodeLabel).Text = r["FllCode"].ToString();
            view.FindViewById<TextView>(Resource.Id.nameLabel).Text = r["Name"].ToString();
            return view;
        }

        protected override string SqlSelect()
        {
            string idWhere = "";
            // The leading "and" joins the filter to the fixed Active = 1 condition. With no
            // filter, the placeholder becomes an empty string.
            if(SqlIdEditorWhere.HasValue()) idWhere = " and " + SqlIdEditorWhere; 
            
            return Tools.Arguments(@"
					select Id, FllCode, Name, Active
					from Projects
					where Active = 1
						{0}
					order by FllCode
				", idWhere);
        }
    }
}
